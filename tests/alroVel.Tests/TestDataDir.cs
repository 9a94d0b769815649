using System;
using System.IO;

namespace alroVel.Tests
{
    /// <summary>
    /// Points the backend's data dir at a fresh temporary folder for one test.
    /// </summary>
    public sealed class TestDataDir : IDisposable
    {
        /// <summary>
        /// Tests in one xUnit collection never run in parallel, which they need because DataDirName
        /// is one static setting.
        /// </summary>
        public const string Collection = "backend data dir";

        public TestDataDir()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "sydenor-test-" + Guid.NewGuid().ToString("N"));
            dravivioApplicationBackendConfig.DataDirName = Path;
        }

        public string Path { get; }

        public void Dispose()
        {
            // DirectoryNotFoundException is an IOException, so a folder already gone is ignored
            // too; a file still open leaves it behind.
            try { Directory.Delete(Path, true); } catch (IOException) { }
        }
    }
}
