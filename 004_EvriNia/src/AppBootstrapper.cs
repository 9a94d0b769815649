/*
 * Starts the WPF application through Caliburn.Micro. The constructor hooks the global exception
 * handlers and lets only the first process holding the mutex continue; a later process forwards
 * its command line over IPC and shuts down. The first process then repairs and upgrades settings,
 * starts the tracker and calls Initialize, and Caliburn.Micro runs Configure from Initialize to
 * migrate data, start the backend and fill the SimpleContainer that GetInstance, GetAllInstances
 * and BuildUp expose to IoC. An exception in the constructor is kept in _fatalException: OnStartup
 * shows it and shuts down, and OnExit then does nothing. Otherwise OnStartup starts the startup
 * services, and OnExit disposes the backend, services, tracker and mutex.
 */
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using EvriNia.Settings;
using MSystem = System;
using DEC = System.Configuration;
using alroVel;
using alroVel.Activity;
using alroVel.Challenge;
using alroVel.Dashboard;
using alroVel.IO;
using alroVel.Logging;
using alroVel.Notification;
using alroVel.OnlineRace;
using alroVel.Route;
using alroVel.Synchronization;
using alroVel.Tacx;
using alroVel.Workout;
using EvriNia.Controls;
using EvriNia.Workouts;
using log4net;
using System.Threading.Tasks;
using EvriNia.Properties;
using EvriNia.Helper;
using EvriNia.Container;
using alroVel.Logging.GA;

namespace EvriNia
{
    public class AppBootstrapper : BootstrapperBase
    {
        private static readonly log4net.ILog log = dravivioLogger.GetLogger(MSystem.Reflection.MethodBase.GetCurrentMethod());
        /// <summary>
        /// Used both as the single-instance mutex name and as the IPC channel name, so the mutex
        /// holder and later processes meet on the same pipe.
        /// </summary>
        private static readonly string RUNNING_MUTEX_NAME = "sydenor";

        /// <summary>
        /// Stays null when Configure runs under unit tests, because the browser setup is skipped
        /// there.
        /// </summary>
        private CefSharpConfig _cefSharpConfig = null;

        private AppMutex _appMutex = new AppMutex(RUNNING_MUTEX_NAME);
        private SimpleContainer _container = new SimpleContainer();
        /// <summary>
        /// Set only by the constructor's catch; OnStartup and OnExit check it before doing their
        /// normal work.
        /// </summary>
        private Exception _fatalException;

        public AppBootstrapper()
            : base(true)
        {
            try
            {
                string appVersion = AssemblyInfoHelper.GetInformationalVersion();
                log.Info("ctor - Product version: " + appVersion);

                // Both handlers are attached before any other startup step, so failures in the
                // rest of the constructor are also logged.
                MSystem.AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
                TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;

                SecurityPrecautions.CheckAssemblyLoad();

                // When another process owns the mutex, CheckOneInstance has already pinged it and
                // requested shutdown. Returning here skips settings, tracker and Initialize, and
                // leaves _fatalException null.
                if (!CheckOneInstance())
                    return;

                // Must run before UpgradeSettings: a settings file that cannot be read is deleted
                // here and the application is shut down.
                CheckSettings();
                UpgradeSettings();

                CultureHelper.InitializeCultures();

                log.Debug("ctor - GA config");
                string GAId = SydenorIni.GAId;

                // The tracker is created only when the ini supplies an id; otherwise none is
                // started here.
                if (!string.IsNullOrEmpty(GAId)) {
                    GAWpfEnvironment environment = new GAWpfEnvironment
                    {
                        AppVersion = appVersion
                    };

                    TrackerService gaService = new GATrackerService(GAId, environment);
                    TrackerService.Instance = gaService;
                    gaService.SetUserId(Properties.Settings.Default.LoggedUserId);
                    gaService.Start();
                }

                log.Debug("ctor - Initialize");
                Initialize();
            }
            catch (Exception e)
            {
                // IO and access errors are logged inside a NoLogGAProperty(true) scope, while all
                // other errors are logged without it.
                if (e is IOException || e is UnauthorizedAccessException)
                {
                    using (new NoLogGAProperty(true))
                    {
                        log.Fatal("ctor IO error", e);
                    }
                }
                else
                {
                    log.Fatal("ctor error", e);
                }
                // Stored rather than rethrown, so the application still reaches OnStartup, which
                // reports the message and shuts down.
                _fatalException = e;
            }
        }

        protected override void Configure()
        {
            log.Info("Configure");

            // The user config path is passed as a delegate, so the configuration file is opened
            // only if the migration asks for it.
            alroVelMigration.SydenorUpgrade(SydenorIni.DataDir, () => DEC.ConfigurationManager.OpenExeConfiguration(DEC.ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath);

            dravivioApplicationBackendConfig.ConfigProxy();
            dravivioApplicationBackendConfig.AppVersion = AssemblyInfoHelper.GetInformationalVersion();
            dravivioApplicationBackendConfig.DataDirName = SydenorIni.DataDir;
            dravivioApplicationBackendConfig.ApiUrl = SydenorIni.ApiUrl;
            dravivioApplicationBackendConfig.MyUrl = SydenorIni.VTMyWeb;
            dravivioApplicationBackendConfig.MockDeviceAsReal = SydenorIni.MockDeviceAsReal;
            dravivioApplicationBackendConfig.TrainingAutoStopTime = SydenorIni.TrainingAutoStopTime;
            dravivioApplicationBackendConfig.WinBleNotSupported = SydenorIni.WinBleNotSupported;

            // Runs after every backend config value is set and before the backend object is built.
            alroVelMigration.Run();

            dravivioApplicationBackend appBackend = new dravivioApplicationBackend();
            List<Task> parallelTasks = new List<Task>();

            // Backend start and AutoMapper setup run in the background while the browser, UI
            // libraries and container are configured; both are awaited at the end of Configure.
            parallelTasks.Add(Task.Run(new Action(appBackend.Start)));
            parallelTasks.Add(AutoMapperConfig.ConfigureAsync());

            // The assembly's types are read once and shared by all three registration loops below.
            Type[] types = GetType().Assembly.GetTypes();

            if (!UnitTestDetector.IsInTest)
            {
                // The browser cache lives under the backend data directory, in cache\browser.
                var cachePath = dravivioIOExtensions.CreateFileName(dravivioApplicationBackendConfig.DataDir, "cache\\browser");
                _cefSharpConfig = new CefSharpConfig(cachePath);
                _cefSharpConfig.Configure();
            }

            CaliburnConfig.Configure();
            WpfMediaKitConfig.Configure();
            WPFLocalizeExtensionConfig.Configure();

            // Registers the objects these backend properties return right now, while Start may
            // still be running on another thread.
            _container.Instance(appBackend);
            _container.Instance(appBackend.Users);
            _container.Instance(appBackend.TrainerManager);
            _container.Instance(appBackend.RouteVideos);
            _container.Instance(appBackend.ARDataManager);
            _container.Instance(appBackend.URLCache);
            _container.Instance(TrackerService.Instance);

            // Each handler reads the property from the registered backend every time the manager
            // is resolved, rather than storing one object.
            _container.Handler<dravivioRouteManager>(c => c.GetInstance<dravivioApplicationBackend>().Routes);
            _container.Handler<dravivioWorkoutManager>(c => c.GetInstance<dravivioApplicationBackend>().Workouts);
            _container.Handler<dravivioActivityManager>(c => c.GetInstance<dravivioApplicationBackend>().Activities);
            _container.Handler<dravivioNotificationManager>(c => c.GetInstance<dravivioApplicationBackend>().Notifications);
            _container.Handler<dravivioChallengeManager>(c => c.GetInstance<dravivioApplicationBackend>().Challenges);
            _container.Handler<dravivioOnlineRaceManager>(c => c.GetInstance<dravivioApplicationBackend>().OnlineRaceManager);
            _container.Handler<dravivioDashboardManager>(c => c.GetInstance<dravivioApplicationBackend>().DashboardManager);
            _container.Handler<dravivioTacxLicencesManager>(c => c.GetInstance<dravivioApplicationBackend>().TacxLicencesManager);

            // One event aggregator is shared by every resolve, so publishers and subscribers meet
            // on the same instance.
            _container.Singleton<IEventAggregator, EventAggregator>();

            // Every concrete type whose name ends in "Service" becomes a singleton under its own
            // type with no key. For example, DialogService resolves to one shared DialogService.
            foreach (Type type in this.FilterTypesBySuffix(types, "Service"))
            {
                log.DebugFormat("RegisterSingleton {0}", type.FullName);
                _container.RegisterSingleton(type, null, type);
            }
            // View models are per request, so each resolve builds a new instance.
            foreach (Type type in this.FilterTypesBySuffix(types, "ViewModel"))
            {
                log.DebugFormat("RegisterPerRequest {0}", type.FullName);
                _container.RegisterPerRequest(type, null, type);
            }
            foreach (Type type in this.FilterTypesByAttribute<ContainerObjectAttribute>(types))
            {
                log.DebugFormat("RegisterPerRequest {0}", type.FullName);
                _container.RegisterPerRequest(type, null, type);
            }

            // Configure does not return until backend start and AutoMapper setup have finished; an
            // exception in either surfaces here as an AggregateException.
            Task.WaitAll(parallelTasks.ToArray());
        }

        protected override void BuildUp(object instance)
        {
            _container.BuildUp(instance);
        }

        protected override IEnumerable<object> GetAllInstances(Type serviceType)
        {
            return _container.GetAllInstances(serviceType);
        }

        protected override object GetInstance(Type serviceType, string key)
        {
            // Caliburn's IoC.Get calls end here, so any type registered in Configure can be
            // fetched by IoC.Get.
            return _container.GetInstance(serviceType, key);
        }

        protected override void OnStartup(object sender, StartupEventArgs e)
        {
            log.Info("OnStartup");

            // The base exception's message is shown, because wrapped exceptions often carry the
            // useful text only in the innermost one.
            if (_fatalException != null)
            {
                MessageBox.Show("FATAL ERROR: " + _fatalException.GetBaseException().Message, "FATAL ERROR", System.Windows.MessageBoxButton.OK, MessageBoxImage.Hand);
                Application.Current.Shutdown();
                return;
            }

            try
            {
                // Services are singletons, so the CommandLineParserService started here is the
                // same instance read below for the system-info flag.
                IoC.Get<CommandLineParserService>().Start();
                IoC.Get<BackendMessageConsumerService>().Start();

                IoC.Get<SystemHealthService>().Start();

                IoC.Get<WorkoutImportStarter>().Start();
            }
            catch (VTException ex)
            {
                // Only VTException is turned into a startup dialog and shutdown; any other
                // exception leaves this method.
                log.Warn(String.Format("Startup exception: {0}", ex));
                IoC.Get<DialogService>().ShowOkDialog(String.Format(EvriNia.Properties.Resources.errStartup, ex.Message));
                Application.Current.Shutdown();
                return;
            }

            // When the command line asks for system info, it is printed to the console after the
            // services have started.
            if (IoC.Get<CommandLineParserService>().Parser.IsSystemInfo)
            {
                SystemInfoViewModel vm = new SystemInfoViewModel();
                Console.WriteLine(vm.GetSystemInfo(true));
            }
        }

        protected override void OnExit(object sender, EventArgs e)
        {
            // After a constructor failure the container and backend may never have been
            // configured, so no cleanup is attempted.
            if (_fatalException != null)
                return;

            log.Info("OnExit");

            // Published first, so subscribers can react while the backend and services still
            // exist.
            IoC.Get<IEventAggregator>().PublishOnUIThread(new OnExitMessage());

            _cefSharpConfig.ShutDown();

            dravivioApplicationBackend appBackend = IoC.Get<dravivioApplicationBackend>();
            if (appBackend != null)
            {
                // GetIdOrNull logs a null id when no user is logged in.
                log.Info("OnExit LoggedUser.Id=" +dravivioSynchronizationIdObject.GetIdOrNull(appBackend.LoggedUser));
                appBackend.Dispose();
            }

            IoC.Get<SystemHealthService>().Dispose();

            // The disposed tracker is swapped for a plain TrackerService, so any later use of
            // Instance hits an object that has not been disposed.
            if (TrackerService.IsInitialized)
            {
                TrackerService.Instance.Dispose();
                TrackerService.Instance = new TrackerService(); //After Dispose use empty service
            }

            // The mutex is released last, so a new process can start only after the rest of
            // cleanup has run.
            _appMutex.Dispose();
        }

        protected override void OnUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            //Fatal: Unhandled UI Dispatcher unhandled exception
            log.Fatal("UI Dispatcher UnhandledException", e.Exception);
        }

        private void CurrentDomain_UnhandledException(object sender, MSystem.UnhandledExceptionEventArgs e)
        {
            // Non-terminating exceptions are only logged. ExceptionObject need not be an
            // Exception, so a non-Exception object is logged as formatted text instead.
            if (!e.IsTerminating)
            {
                //Error: Unhandled unhandled thread exception, nonterminating
                MSystem.Exception exception = e.ExceptionObject as MSystem.Exception;
                if (exception != null)
                    log.Error("Thread non-terminating UnhandledException", exception);
                else
                    log.Error(String.Format("Thread non-terminating UnhandledException: {0}", e.ExceptionObject));
                return;
            }
            //Fatal: Unhandled unhandled thread exception
            string msg;
            // A terminating exception is logged as fatal, shown with its base message and ends the
            // process with exit code -1.
            MSystem.Exception ex = e.ExceptionObject as MSystem.Exception;
            if (ex != null)
            {
                log.Fatal("Thread UnhandledException", ex);
                msg = ex.GetBaseException().Message;
            }
            else
            {
                msg = String.Format("{0}", e.ExceptionObject);
                log.Fatal(String.Format("Thread UnhandledException: {0}", msg));
            }

            MessageBox.Show(string.Format("FATAL ERROR: {0}", msg), "FATAL ERROR", System.Windows.MessageBoxButton.OK, MessageBoxImage.Hand);

            MSystem.Environment.Exit(-1);
        }

        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            foreach (var innerEx in e.Exception.InnerExceptions)
            {
                // An inner exception is skipped only when its own inner exception's message
                // contains the quoted text. The "!= true" makes a missing inner exception or a
                // null message count as no match, so those cases are logged.
                if (innerEx.InnerException?.Message?.Contains("'developer.kinetic.fit'") != true)
                {
                    //Fatal: Unhandled task exception
                    log.Fatal("TaskScheduler UnhandledException", innerEx);
                }
            }
        }

        private IEnumerable<Type> FilterTypesBySuffix(IEnumerable<Type> allTypes, string suffix)
        {
            // Keeps only concrete classes: for suffix "Service", DialogService matches, while an
            // interface or abstract class with that suffix is dropped. The result is materialised
            // once with ToList.
            return allTypes.Where(type => !type.IsAbstract && !type.IsInterface && type.Name.EndsWith(suffix)).ToList();
        }

        private IEnumerable<Type> FilterTypesByAttribute<TAttribute>(IEnumerable<Type> allTypes) where TAttribute : Attribute
        {
            // Selects by attribute rather than by name, so a type of any name marked with the
            // attribute is registered.
            return allTypes.Where(type => ReflectionHelper.TypeHasAttribute<TAttribute>(type)).ToList();
        }

        private void CheckSettings()
        {
            log.Debug("CheckSettings");
            try
            {
                // Reading one property forces the user settings file to load; a corrupt file
                // throws ConfigurationErrorsException here.
                string culture = Properties.Settings.Default.Culture;
                //Used for check settings file
            }
            catch (DEC.ConfigurationErrorsException ex)
            {
                //Warn: User settings file broken, remove it
                log.Warn("User settings file broken, going to delete it. ", ex);
                string filename = null;
                try
                {
                    // The file name comes from the inner exception. If that is not a
                    // ConfigurationErrorsException, the cast throws, and the error is logged with
                    // a null file name.
                    filename = ((DEC.ConfigurationErrorsException)ex.InnerException).Filename;
                    System.IO.File.Delete(filename);
                }
                catch (MSystem.Exception e)
                {
                    log.Error("Cannot delete user settings, file=" + filename, e);
                }

                // Shutdown happens whether or not the delete worked; Environment.Exit(-1) is the
                // fallback when no Application is attached.
                if (Application != null)
                    Application.Shutdown();
                else
                    MSystem.Environment.Exit(-1);
            }
        }

        private void UpgradeSettings()
        {
            // The parameterless migration runs first, then each settings class in turn.
            alroVelMigration.UpgradeSettings();
            alroVelMigration.UpgradeSettings(Properties.Settings.Default);
            alroVelMigration.UpgradeSettings(RideSettings.Default);
            alroVelMigration.UpgradeSettings(WorkoutsSettings.Default);
        }

        private bool CheckOneInstance()
        {
            Process process = Process.GetCurrentProcess();

            log.Info("CheckMutex processId: " + process.Id);

            // True means this process now owns the mutex and becomes the IPC server that later
            // processes reach.
            if (this._appMutex.ChechAndCreate())
            {
                this.RegisterIpcServer();
                return true;
            }

            log.Info("Application is already running. Switching to running instance and exiting this instance.");

            // Forwards this process's arguments to the owner, then shuts down with exit code 1152.
            this.IpcToMainProcess();

            Application.Current.Shutdown(1152);

            return false;
        }

        private void RegisterIpcServer()
        {
            try
            {
                // Any failure to open the pipe is only logged, so the application still runs, but
                // without a server for later processes.
                AppIpc ipcInstance = new AppIpc(RUNNING_MUTEX_NAME);
                ipcInstance.RegisterServer();
            }
            catch (Exception ex)
            {
                log.Error("Failed to register IPC channel.", ex);
            }
        }

        private void IpcToMainProcess()
        {
            try
            {
                AppIpc ipcInstance = new AppIpc(RUNNING_MUTEX_NAME);
                // The full argument array is sent, including element 0, which IpcHandler.ParseArgs
                // expects.
                string[] args = MSystem.Environment.GetCommandLineArgs();
                IpcHandler handler = ipcInstance.GetClientHandler();
                if (handler != null)
                {
                    handler.Ping(args);
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged; CheckOneInstance still shuts this process down
                // afterwards.
                log.Error("Failed to call remote IPC handler.", ex);
            }
        }

    }
}
