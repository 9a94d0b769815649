/*
 * Feeds argument arrays to CommandLineParser and checks the system info switch and which file, if
 * any, is taken as the workout to import.
 */
using Xunit;

namespace EvriNia.Tests
{
    public class CommandLineParserTests
    {
        [Fact]
        public void FindsTheSystemInfoSwitchAndTheWorkoutFileToImport()
        {
            var parser = new CommandLineParser();

            // The first argument is the program path; the workout path is picked even though its
            // extension is upper case.
            parser.ParseArgs(new[] { @"C:\Program Files\Sydenor\Sydenor.exe", "--SystemInfo", @"C:\Workouts\Ramp test.ERG" });

            Assert.True(parser.IsSystemInfo);
            Assert.Equal(@"C:\Workouts\Ramp test.ERG", parser.WorkoutImport);
        }

        [Fact]
        public void TakesNoOtherFileAndNotTheProgramItself()
        {
            var parser = new CommandLineParser();

            // The first argument is skipped as the program even though it is named like a workout,
            // and a text file is not taken.
            parser.ParseArgs(new[] { @"C:\Sydenor\workout.mrc", @"C:\Workouts\notes.txt", "--silent" });

            Assert.False(parser.IsSystemInfo);
            Assert.Null(parser.WorkoutImport);
            // Only the last extension counts: a zipped .erg is not an import file.
            Assert.False(CommandLineParser.IsWorkoutImportFile(@"C:\Workouts\ramp.erg.zip"));
        }
    }
}
