using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace alroVel
{
    /// <summary>
    /// One lock object per file path, so that a file is never read and written at once.
    /// </summary>
    public class dravivioFileLoader
    {
        protected static readonly log4net.ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());

        /// <summary>
        /// Keys are full paths compared ignoring case, so different spellings of one file share a
        /// lock. Entries are never removed.
        /// </summary>
        private static readonly Dictionary<string, object> pathLocks = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        protected static object GetLockObjectForPath(string path)
        {
            // An invalid path throws here, before any lock is taken.
            string key = Path.GetFullPath(path);
            lock (pathLocks)
            {
                object lockObject;
                if (!pathLocks.TryGetValue(key, out lockObject))
                {
                    lockObject = new object();
                    pathLocks.Add(key, lockObject);
                }
                return lockObject;
            }
        }

        /// <summary>
        /// The text of the file, or null when it does not exist or cannot be read.
        /// </summary>
        public static string LoadFileAsString(string filePath)
        {
            // Serializes access only within this process.
            lock (GetLockObjectForPath(filePath))
            {
                try
                {
                    // Exceptions other than IOException and UnauthorizedAccessException propagate
                    // to the caller.
                    return File.Exists(filePath) ? File.ReadAllText(filePath) : null;
                }
                catch (IOException ex)
                {
                    log.Error("LoadFileAsString error, file: " + filePath, ex);
                    return null;
                }
                catch (UnauthorizedAccessException ex)
                {
                    log.Error("LoadFileAsString error, file: " + filePath, ex);
                    return null;
                }
            }
        }
    }
}
