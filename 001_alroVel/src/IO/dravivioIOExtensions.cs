/*
 * Builds paths and FileInfo objects relative to a directory.
 */
using System.IO;

using WinPath = System.IO.Path;

namespace alroVel.IO
{
    public static class dravivioIOExtensions
    {
        public static FileInfo CreateFileInfo(this DirectoryInfo dirInfo, string path)
        {
            return new FileInfo(CreateFileName(dirInfo, path));
        }
        
        public static string CreateFileName(this DirectoryInfo dirInfo, string path)
        {
            // Path.Combine returns path unchanged when it is rooted, so an absolute path ignores
            // dirInfo.
            return WinPath.Combine(dirInfo.FullName, path);
        }
    }
}
