using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using alroVel.Activity;
using alroVel.Cache;
using alroVel.Route;
using alroVel.Route.RouteVideo;
using alroVel.Synchronization;
using alroVel.User;
using log4net;

namespace alroVel
{
    /// <summary>
    /// The whole backend of the application.
    /// </summary>
    /// <remarks>
    /// An area adds its manager here: a manager of the whole program is created in the constructor and registered in
    /// <see cref="Start"/>; a manager of the logged user is created and registered in <see cref="CreateUserManagers"/>.
    /// </remarks>
    public class dravivioApplicationBackend : IDisposable
    {
        private static readonly ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());

        private const string UsersDirName = "Users";

        private readonly dravivioSynchronizationManager synchronizationManager = new dravivioSynchronizationManager();
        private readonly List<dravivioISynchronizable> userSyncObjects = new List<dravivioISynchronizable>();
        private List<object> startupMessages = new List<object>();

        private dravivioWeakEvent<GenericValueAction<object>> _NewMessage;

        /// <summary>
        /// A message for the user (e.g. alroVelMessage).
        /// </summary>
        public event GenericValueAction<object> NewMessage { add { _NewMessage += value; } remove { _NewMessage -= value; } }

        public static dravivioApplicationBackend LastInstance { get; private set; }

        public dravivioApplicationBackend()
        {
            LastInstance = this;

            URLCache = new dravivioURLCache();
            Users = new dravivioUserFileBasedManager();
            RouteVideos = new dravivioRouteFileBasedVideoManager();
        }

        public dravivioURLCache URLCache { get; private set; }

        public dravivioUsersManager Users { get; private set; }

        public dravivioUser LoggedUser
        {
            get { return Users.LoggedUser; }
        }

        public dravivioRouteVideoManager RouteVideos { get; private set; }

        /// <summary>
        /// The routes of the logged user (null while nobody is logged in).
        /// </summary>
        public dravivioRouteManager Routes { get; private set; }

        /// <summary>
        /// The activities of the logged user (null while nobody is logged in).
        /// </summary>
        public dravivioActivityManager Activities { get; private set; }

        /// <summary>
        /// Starts the synchronization of every manager with the server; the managers of the logged user join when one logs in.
        /// </summary>
        public void Start()
        {
            log.Info("Start");
            Register(Users);
            Register(RouteVideos);

            Users.LoggedUserChanged += Users_LoggedUserChanged;
            CreateUserManagers(LoggedUser);

            synchronizationManager.StartSynchronization();
        }

        private void Users_LoggedUserChanged(dravivioUser oldUser, dravivioUser newUser)
        {
            lock (synchronizationManager)
            {
                foreach (var syncObject in userSyncObjects)
                {
                    synchronizationManager.Remove(syncObject);
                }
            }
            userSyncObjects.Clear();
            CreateUserManagers(newUser);
        }

        private void CreateUserManagers(dravivioUser user)
        {
            Routes = user == null ? null : new dravivioRouteFileBasedManager(user);
            Activities = user == null ? null : new dravivioActivityFileBasedManager(user);

            if (user == null)
                return;
            RegisterUser(Routes);
            RegisterUser(Activities);
        }

        private void Register(dravivioISynchronizable syncObject)
        {
            lock (synchronizationManager)
            {
                synchronizationManager.Add(syncObject);
            }
        }

        private void RegisterUser(dravivioISynchronizable syncObject)
        {
            userSyncObjects.Add(syncObject);
            Register(syncObject);
        }

        /// <summary>
        /// Synchronizes every manager with the server now.
        /// </summary>
        public void ForceSynchronizeAll()
        {
            lock (synchronizationManager)
            {
                foreach (var syncObject in synchronizationManager)
                {
                    syncObject.ForceSynchronize();
                }
            }
        }

        public void Dispose()
        {
            log.Info("Dispose");
            Users.LoggedUserChanged -= Users_LoggedUserChanged;
            synchronizationManager.Dispose();
            LoggedUser?.SetDeviceManagerEnable(false);
        }

        public void PublishMessage(object message)
        {
            lock (this)
            {
                if (startupMessages != null)
                {
                    startupMessages.Add(message);
                    return;
                }
            }
            _NewMessage?.Call(message);
        }

        /// <summary>
        /// The messages published before the application could show them are published now; later ones at once.
        /// </summary>
        public void PublishStartupMessages()
        {
            List<object> messages;
            lock (this)
            {
                messages = startupMessages;
                startupMessages = null;
            }
            foreach (object message in messages ?? new List<object>())
            {
                _NewMessage?.Call(message);
            }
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
