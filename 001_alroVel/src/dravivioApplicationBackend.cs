/*
 * Holds the program's managers and runs their synchronization with the server. The constructor
 * builds the program-wide managers, Start registers them with one synchronization manager and
 * builds the logged user's managers, and each change of user swaps the user's managers out of the
 * synchronization and builds new ones. A running training keeps the periodic synchronization off.
 * Messages for the user wait in a list until PublishStartupMessages and are raised at once after
 * that.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using alroVel.Activity;
using alroVel.AR;
using alroVel.Cache;
using alroVel.Challenge;
using alroVel.Dashboard;
using alroVel.Device.Trainer;
using alroVel.Notification;
using alroVel.OnlineRace;
using alroVel.Route;
using alroVel.Route.RouteVideo;
using alroVel.Synchronization;
using alroVel.Tacx;
using alroVel.Training;
using alroVel.User;
using alroVel.Workout;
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

        /// <summary>
        /// Adding objects to this manager, removing them and looping over them all take a lock on
        /// it, so registration, removal and ForceSynchronizeAll never overlap.
        /// </summary>
        private readonly dravivioSynchronizationManager synchronizationManager = new dravivioSynchronizationManager();
        /// <summary>
        /// The logged user's objects registered in the manager, kept so that a change of user
        /// removes exactly these and leaves the program-wide ones in place.
        /// </summary>
        private readonly List<dravivioISynchronizable> userSyncObjects = new List<dravivioISynchronizable>();
        /// <summary>
        /// Messages waiting for PublishStartupMessages; once that has run the field is null, which
        /// makes PublishMessage raise NewMessage at once.
        /// </summary>
        private List<object> startupMessages = new List<object>();

        private dravivioWeakEvent<GenericValueAction<object>> _NewMessage;

        /// <summary>
        /// A message for the user (e.g. alroVelMessage).
        /// </summary>
        public event GenericValueAction<object> NewMessage { add { _NewMessage += value; } remove { _NewMessage -= value; } }

        /// <summary>
        /// Each constructor sets this, so with several backends it is the one created last.
        /// </summary>
        public static dravivioApplicationBackend LastInstance { get; private set; }

        public dravivioApplicationBackend()
        {
            LastInstance = this;

            // Only the program-wide managers are built here; the logged user's managers wait for
            // Start.
            URLCache = new dravivioURLCache();
            Users = new dravivioUserFileBasedManager();
            TrainerManager = new dravivioTrainerFileBasedManager();
            RouteVideos = new dravivioRouteFileBasedVideoManager();
            ARDataManager = new dravivioARDataManager();
        }

        public dravivioURLCache URLCache { get; private set; }

        public dravivioUsersManager Users { get; private set; }

        public dravivioARDataManager ARDataManager { get; private set; }

        public dravivioUser LoggedUser
        {
            get { return Users.LoggedUser; }
        }

        public dravivioTrainerManager TrainerManager { get; private set; }

        public dravivioRouteVideoManager RouteVideos { get; private set; }

        // The managers of the logged user (null while nobody is logged in).

        public dravivioRouteManager Routes { get; private set; }

        public dravivioWorkoutManager Workouts { get; private set; }

        public dravivioActivityManager Activities { get; private set; }

        public dravivioNotificationManager Notifications { get; private set; }

        public dravivioChallengeManager Challenges { get; private set; }

        public dravivioDashboardManager DashboardManager { get; private set; }

        public dravivioOnlineRaceManager OnlineRaceManager { get; private set; }

        public dravivioTacxLicencesManager TacxLicencesManager { get; private set; }

        /// <summary>
        /// The training being ridden (null when none): the periodic synchronization waits until it ends.
        /// </summary>
        public dravivioTraining RunningTraining { get; private set; }

        /// <summary>
        /// Periodic synchronization stays off from here until UnsetTraining gets this same
        /// training; a second SetTraining simply replaces the running one.
        /// </summary>
        public void SetTraining(dravivioTraining training)
        {
            RunningTraining = training;
            synchronizationManager.Enabled = false;
        }

        public void UnsetTraining(dravivioTraining training)
        {
            // An unset for an older training is ignored: SetTraining(a), then SetTraining(b), then
            // UnsetTraining(a) leaves b running and the synchronization off.
            if (RunningTraining != training)
                return;
            RunningTraining = null;
            synchronizationManager.Enabled = true;
        }

        /// <summary>
        /// Starts the synchronization of every manager with the server; the managers of the logged user join when one logs in.
        /// </summary>
        public void Start()
        {
            log.Info("Start");
            Register(Users);
            Register(TrainerManager);
            Register(RouteVideos);
            Register(ARDataManager.ServerInfo);

            // Start builds the current user's managers itself; the handler covers each later
            // change of user.
            Users.LoggedUserChanged += Users_LoggedUserChanged;
            CreateUserManagers(LoggedUser);

            synchronizationManager.StartSynchronization();
        }

        private void Users_LoggedUserChanged(dravivioUser oldUser, dravivioUser newUser)
        {
            // Removing under the same lock keeps ForceSynchronizeAll from looping over the manager
            // while the old user's objects are leaving it.
            lock (synchronizationManager)
            {
                foreach (var syncObject in userSyncObjects)
                {
                    synchronizationManager.Remove(syncObject);
                }
            }
            userSyncObjects.Clear();
            // With no new user the user manager properties become null and nothing is registered.
            CreateUserManagers(newUser);
        }

        private void CreateUserManagers(dravivioUser user)
        {
            Routes = user == null ? null : new dravivioRouteFileBasedManager(user);
            Workouts = user == null ? null : new dravivioWorkoutFileBaseManager(user);
            Activities = user == null ? null : new dravivioActivityFileBasedManager(user);
            Notifications = user == null ? null : new dravivioNotificationFileBasedManager(user);
            Challenges = user == null ? null : new dravivioChallengeFileBasedManager(user);
            // Built after Notifications because it takes that manager's notification list; built
            // earlier, it would read the previous user's manager or null.
            DashboardManager = user == null ? null : new dravivioDashboardFileBasedManager(user, Notifications.NotificationList);
            OnlineRaceManager = user == null ? null : new dravivioOnlineRaceManager(user);
            TacxLicencesManager = user == null ? null : new dravivioTacxLicencesManager(user);

            if (user == null)
                return;
            RegisterUser(Routes);
            RegisterUser(Workouts);
            RegisterUser(Activities);
            RegisterUser(Notifications);
            RegisterUser(Challenges);
            RegisterUser(DashboardManager);
            RegisterUser(OnlineRaceManager);
            RegisterUser(TacxLicencesManager);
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
            // Each object is forced while the lock is held, so no object can join or leave the
            // manager during the loop.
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
            // With nobody logged in there is no device manager to turn off.
            LoggedUser?.SetDeviceManagerEnable(false);
        }

        public void PublishMessage(object message)
        {
            // The check and the add happen under the same lock PublishStartupMessages takes, so no
            // message is added to the list after that list has been taken, and none is lost.
            lock (this)
            {
                if (startupMessages != null)
                {
                    startupMessages.Add(message);
                    return;
                }
            }
            // After startup the event is raised outside the lock, so handlers do not hold it.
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
                // Taking the list and setting the field to null in one locked step switches
                // PublishMessage over to immediate delivery.
                messages = startupMessages;
                startupMessages = null;
            }
            // A second call finds null and raises nothing; the held messages are raised in the
            // order they were published.
            foreach (object message in messages ?? new List<object>())
            {
                _NewMessage?.Call(message);
            }
        }

        /// <summary>
        /// If no backend has been created yet, the message is dropped.
        /// </summary>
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
            // Path.Combine skips the empty subdir: user 42 with "Routes" gives Users/42/Routes
            // under the data folder, and with null just Users/42.
            return CreateDir(Path.Combine(CreateUserDataSubdir().FullName, userId.ToString(), subdir ?? string.Empty));
        }

        /// <summary>
        /// Folder of the user's data that stays on this computer (local application data).
        /// </summary>
        public static DirectoryInfo CreateUserAppDataLocalSubdir(int userId, string subdir)
        {
            // Uses local rather than roaming application data, under the same folder name; if
            // DataDirName is a full path, Path.Combine returns it unchanged.
            string localDataDir = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), dravivioApplicationBackendConfig.DataDirName);
            return CreateDir(Path.Combine(localDataDir, UsersDirName, userId.ToString(), subdir ?? string.Empty));
        }

        /// <summary>
        /// DirectoryInfo.Create also makes any missing parent folders, so a nested user folder is
        /// created in one call.
        /// </summary>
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
