using System;
using System.IO;
using System.Linq;

namespace EvriNia
{
    /// <summary>
    /// The program's arguments: a workout file to import (the program is started by opening it)
    /// and <c>--systeminfo</c> (print the system information).
    /// </summary>
    public class CommandLineParser
    {
        private const string SYSTEM_INFO = "--systeminfo";
        private static readonly string[] WorkoutImportExtensions = { ".erg", ".mrc" };

        public string WorkoutImport { get; private set; }

        public bool IsSystemInfo { get; private set; }

        public static bool IsWorkoutImportFile(string fileName)
        {
            string extension = Path.GetExtension(fileName);
            return WorkoutImportExtensions.Any(e => e.Equals(extension, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Arguments as <see cref="Environment.GetCommandLineArgs"/> gives them: the program first.
        /// </summary>
        public void ParseArgs(string[] args)
        {
            foreach (string arg in args.Skip(1))
            {
                if (SYSTEM_INFO.Equals(arg, StringComparison.OrdinalIgnoreCase))
                {
                    IsSystemInfo = true;
                }
                else if (IsWorkoutImportFile(arg))
                {
                    WorkoutImport = arg;
                }
            }
        }
    }
}
