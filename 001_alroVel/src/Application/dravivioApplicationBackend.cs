using System.IO;

namespace alroVel
{
    /// <summary>
    /// The whole backend of the application.
    /// </summary>
    public class dravivioApplicationBackend
    {
        private const string UsersDirName = "Users";

        private dravivioWeakEvent<GenericValueAction<object>> _NewMessage;

        /// <summary>
        /// A message for the user (e.g. alroVelMessage).
        /// </summary>
        public event GenericValueAction<object> NewMessage { add { _NewMessage += value; } remove { _NewMessage -= value; } }

        public static dravivioApplicationBackend LastInstance { get; private set; }

        public dravivioApplicationBackend()
        {
            LastInstance = this;
        }

        public void PublishMessage(object message)
        {
            _NewMessage?.Call(message);
        }

        public static void PublishMessageLastInstance(object message)
        {
            LastInstance?.PublishMessage(message);
        }

        public static DirectoryInfo CreateDataSubdir(string name)
        {
            return CreateDir(Path.Combine(dravivioApplicationBackendConfig.DataDir.FullName, name));
        }

        public static DirectoryInfo CreateUserDataSubdir()
        {
            return CreateDataSubdir(UsersDirName);
        }

        public static DirectoryInfo CreateUserDataSubdir(int userId, string subdir = null)
        {
            return CreateDir(Path.Combine(CreateUserDataSubdir().FullName, userId.ToString(), subdir ?? string.Empty));
        }

        /// <summary>
        /// Folder of the user's data that stays on this computer (local application data).
        /// </summary>
        public static DirectoryInfo CreateUserAppDataLocalSubdir(int userId, string subdir)
        {
            string localDataDir = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), dravivioApplicationBackendConfig.DataDirName);
            return CreateDir(Path.Combine(localDataDir, UsersDirName, userId.ToString(), subdir ?? string.Empty));
        }

        private static DirectoryInfo CreateDir(string path)
        {
            var dir = new DirectoryInfo(path);
            if (!dir.Exists)
            {
                dir.Create();
            }
            return dir;
        }
    }
}
