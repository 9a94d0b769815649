/*
 * Checks the file loader and the data directory helpers inside a temporary data directory. A
 * workout round-trips through XML and JSON under a user's subfolder. A check hash makes a settings
 * file edited by hand load as null, and corrupt files load as null and are renamed with an .err
 * suffix. The save cryptor's output has AES-sized blocks and decrypts back to its input.
 */
using System;
using System.IO;
using alroVel.IO;
using alroVel.Workout;
using Xunit;

namespace alroVel.Tests
{
    /// <summary>
    /// Settings with a CheckHash, which the loader fills on save and checks on load.
    /// </summary>
    public class CheckedSettings : dravivioISaveCheck
    {
        public string Name { get; set; }
        public int Weight { get; set; }
        public string CheckHash { get; set; }
    }

    [Collection(TestDataDir.Collection)]
    public class StorageTests
    {
        [Fact]
        public void SavesAndLoadsXmlAndJsonInTheDataDir()
        {
            using (new TestDataDir())
            {
                // User 7's Workouts folder lies under DataDir/Users/7, as the last assertion
                // checks.
                DirectoryInfo dir = dravivioApplicationBackend.CreateUserDataSubdir(7, "Workouts");
                var workout = new dravivioWorkout { Id = 12, Name = "Sweet spot", Duration = 3600 };
                workout.Segments.Add(new dravivioWorkoutSegment { Duration = 600, Value = 200 });

                FileInfo xml = dir.CreateFileInfo("workout.xml");
                dravivioFileLoader<dravivioWorkout>.SaveToFile(xml, workout);
                dravivioWorkout fromXml = dravivioFileLoader<dravivioWorkout>.LoadFromFile(xml);

                FileInfo json = dir.CreateFileInfo("workout.json");
                dravivioFileLoader<dravivioWorkout>.SaveJsonToFile(json, workout);
                dravivioWorkout fromJson = dravivioFileLoader<dravivioWorkout>.LoadJsonFromFile(json);

                // Both formats must restore the same id, name and single segment.
                foreach (var loaded in new[] { fromXml, fromJson })
                {
                    Assert.Equal(12, loaded.Id);
                    Assert.Equal("Sweet spot", loaded.Name);
                    Assert.Equal(200, Assert.Single(loaded.Segments).Value);
                }
                Assert.StartsWith(Path.Combine(dravivioApplicationBackendConfig.DataDir.FullName, "Users", "7", "Workouts"), xml.FullName);
            }
        }

        [Fact]
        public void SaveCheckRejectsAFileEditedOutsideTheProgram()
        {
            using (var dataDir = new TestDataDir())
            {
                string file = dravivioApplicationBackend.CreateDataSubdir("Settings").CreateFileName("settings.xml");
                dravivioFileLoader<CheckedSettings>.SaveToFile(file, new CheckedSettings { Name = "rider", Weight = 70 });

                CheckedSettings loaded = dravivioFileLoader<CheckedSettings>.LoadFromFile(file);
                Assert.Equal(70, loaded.Weight);
                // Saving wrote a non-empty hash into the file.
                Assert.False(string.IsNullOrEmpty(loaded.CheckHash));

                // Changing only the weight in the saved XML leaves the old hash in place, and the
                // loader then returns null.
                File.WriteAllText(file, File.ReadAllText(file).Replace("<Weight>70</Weight>", "<Weight>60</Weight>"));
                Assert.Null(dravivioFileLoader<CheckedSettings>.LoadFromFile(file));
            }
        }

        [Fact]
        public void CorruptFilesAreMovedAsideAndLoadAsNothing()
        {
            using (new TestDataDir())
            {
                DirectoryInfo dir = dravivioApplicationBackend.CreateDataSubdir("Broken");
                string xml = dir.CreateFileName("broken.xml");
                string json = dir.CreateFileName("broken.json");
                File.WriteAllText(xml, "<dravivioWorkout><Name>cut off");
                File.WriteAllText(json, "{\"Name\": ");

                // A truncated file loads as null and is moved to its name with .err appended, so
                // the original path no longer exists.
                Assert.Null(dravivioFileLoader<dravivioWorkout>.LoadFromFile(xml));
                Assert.Null(dravivioFileLoader<dravivioWorkout>.LoadJsonFromFile(json));

                Assert.False(File.Exists(xml));
                Assert.False(File.Exists(json));
                Assert.True(File.Exists(xml + ".err"));
                Assert.True(File.Exists(json + ".err"));
            }
        }

        [Fact]
        public void SaveCryptorEncryptsWithAes()
        {
            var curve = Tuple.Create(new[] { 0.0, 3.0, 0.0, 0.006 }, "fluid");

            string encrypted = dravivioSaveCryptor.EncryptObject(curve);

            Assert.DoesNotContain("fluid", encrypted);
            // AES works on 16-byte blocks, so the decoded ciphertext length is a multiple of 16.
            Assert.Equal(0, Convert.FromBase64String(encrypted).Length % 16);
            Assert.Equal(curve, dravivioSaveCryptor.DecryptObject<Tuple<double[], string>>(encrypted), new TupleComparer());
            Assert.Equal("secret", dravivioSaveCryptor.DecryptString(dravivioSaveCryptor.EncryptString("secret")));
        }

        /// <summary>
        /// Tuple's own equality compares the double array by reference, so this comparer checks the
        /// elements; GetHashCode gives one value for all tuples, leaving Equals to decide.
        /// </summary>
        private class TupleComparer : System.Collections.Generic.IEqualityComparer<Tuple<double[], string>>
        {
            public bool Equals(Tuple<double[], string> x, Tuple<double[], string> y) =>
                x.Item2 == y.Item2 && System.Linq.Enumerable.SequenceEqual(x.Item1, y.Item1);

            public int GetHashCode(Tuple<double[], string> obj) => 0;
        }
    }
}
