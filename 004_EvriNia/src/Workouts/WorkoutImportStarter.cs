/*
 * Startup task that opens the workout import screen for a file named on the command line;
 * ShowWorkoutImport is a second entry point for a given file name. When no user is logged in, and
 * always at startup, the view is deferred through FirstLoginActionsService.SetMainContent as a
 * factory. Otherwise it navigates at once with a MainNavigateMessage. Import is refused with a
 * logged warning while a training is running. Each request builds a new WorkoutImportView and sets
 * FileName on its bound view model.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using log4net;
using EvriNia.Container;
using EvriNia.Main;
using EvriNia.Controls;
using alroVel;
using alroVel.User;

namespace EvriNia.Workouts
{
    [ContainerObject]
    public class WorkoutImportStarter : StartupTask
    {
        private static readonly log4net.ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());

        protected readonly IEventAggregator _messenger;
        private readonly CommandLineParser _cmdParser;
        private readonly FirstLoginActionsService _firstLoginActionsService;
        private readonly dravivioApplicationBackend _appBackend;
        private readonly dravivioUsersManager _usersManager;

        public WorkoutImportStarter(
            IEventAggregator messenger,
            dravivioApplicationBackend appBackend,
            dravivioUsersManager usersManager,
            FirstLoginActionsService firstLoginActionsService,
            CommandLineParserService cmdParserService)
        {
            _messenger = messenger;
            _appBackend = appBackend;
            _usersManager = usersManager;
            _cmdParser = cmdParserService.Parser;
            _firstLoginActionsService = firstLoginActionsService;
        }

        public void Start()
        {
            string importFileName = _cmdParser.WorkoutImport;
            // With no import option on the command line, startup does nothing.
            if(importFileName == null)
            {
                return;
            }
            // Start always defers until after login without checking LoggedUser, unlike
            // ShowWorkoutImport.
            ShowWorkoutImportAfterLogin(importFileName);
        }

        public void ShowWorkoutImport(string fileName)
        {
            // This check comes first: the file is only logged and dropped, not kept for later.
            if (_appBackend.RunningTraining != null)
            {
                log.Warn(string.Format("Cannot import workout when a training is running: {0}", fileName));
                return;
            }
            if(_usersManager.LoggedUser == null)
            {
                ShowWorkoutImportAfterLogin(fileName);
            }
            else
            {
                // Moves to the UI thread, then posts the navigation message asynchronously on it.
                Execute.OnUIThread(() =>
                    _messenger.BeginPublishOnUIThread(
                        new MainNavigateMessage(CreateWorkoutImport(fileName))));
            }
        }

        private void ShowWorkoutImportAfterLogin(string fileName)
        {
             // A factory is passed, so the view is created only when the service invokes it.
             _firstLoginActionsService.SetMainContent(() =>
                 CreateWorkoutImport(fileName));
        }

        private WorkoutImportView CreateWorkoutImport(string fileName)
        {
            var workoutImportView = new WorkoutImportView();
            // FileName is set on the view model already bound to the new view.
            var viewModel = workoutImportView.GetBindModel<WorkoutImportViewModel>();
            viewModel.FileName = fileName;
            return workoutImportView;
        }
    }
}
