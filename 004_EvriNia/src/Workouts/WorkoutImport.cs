/*
 * Imports a workout file and hands the result on. ChooseFile picks an .mrc or .erg file, remembers
 * its folder and runs the import on a pool thread. The import checks the file's size, reads it as
 * text and sends it to the workout manager. A new workout is kept here so it can be renamed and
 * started, while an existing one goes straight to pretraining. A changed name is sent on
 * StartWorkout or on unload, and Reset clears the state before any navigation.
 */
using Caliburn.Micro;
using log4net;
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using EvriNia.Controls;
using EvriNia.Helper;
using EvriNia.Main;
using EvriNia.Properties;
using alroVel;
using alroVel.Api;
using alroVel.User;
using alroVel.Workout;

namespace EvriNia.Workouts
{
    public class WorkoutImportViewModel : SubscribedViewModelBase,
        Caliburn.Micro.IHandle<OnExitMessage>
    {
        static log4net.ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());

        /// <summary>
        /// 10 * 1024 * 1024 = 10,485,760 bytes; a larger file is refused before its content is
        /// read.
        /// </summary>
        const long MAX_FILE_SIZE = 10 * 1024 * 1024;

        readonly DialogService _dialogService;
        readonly dravivioWorkoutManager _workoutManager;
        readonly dravivioUser _user;

        string _fileName;
        dravivioWorkout _workout;
        string _workoutName;
        bool _tryAgainEnabled;

        public WorkoutImportViewModel(DialogService dialogService,
            dravivioWorkoutManager workoutManager,
            dravivioUsersManager usersManager)
        {
            _dialogService = dialogService;
            _workoutManager = workoutManager;
            _user = usersManager.LoggedUser;
        }

        public string FileName
        {
            get { return _fileName; }
            set
            {
                _fileName = value;
                NotifyOfPropertyChange(() => FileName);
            }
        }

        public dravivioWorkout Workout
        {
            get { return _workout; }
            // The setter also resets _workoutName from the new workout's name without the
            // WorkoutName validation, so a null workout gives a null name.
            set
            {
                _workout = value;
                NotifyOfPropertyChange(() => Workout);

                _workoutName = _workout?.Name;
                NotifyOfPropertyChange(() => WorkoutName);
            }
        }

        public string WorkoutName
        {
            get { return _workoutName; }
            set
            {
                // The value is trimmed first, then checked as mandatory and at most 255 characters
                // before it is stored.
                value = Validations.Trim(value);
                Validations.CheckMandatory(value);
                Validations.CheckMaxLength(value, 255);
                _workoutName = value;
                NotifyOfPropertyChange(() => WorkoutName);
            }
        }

        public bool TryAgainEnabled
        {
            get { return _tryAgainEnabled; }
            set
            {
                _tryAgainEnabled = value;
                NotifyOfPropertyChange(() => TryAgainEnabled);
            }
        }

        protected override void DoLoad()
        {
            base.DoLoad();

            // If a file was already chosen when the view loads, the import runs again on a pool
            // thread.
            if (FileName != null)
                Task.Run(() => ImportWorkout());
        }

        protected override void DoUnload()
        {
            base.DoUnload();

            // On unload, a pending name edit is sent; after Reset, Workout is null, so nothing is
            // sent.
            if (Workout != null)
                ChangeWorkoutName();
        }

        public void ChooseFile()
        {
            NotificationHide();

            var initDir = WorkoutsSettings.Default.WorkoutImportDir;
            // The last import folder is reused only while it still exists; otherwise the dialog
            // gets null as its start folder.
            if (!Directory.Exists(initDir))
                initDir = null;

            var path = _dialogService.OpenFileDialog(
                    $"{Resources.txtWorkoutImportFiles}|*.mrc;*.erg", initDir);

            // A null path means the dialog was cancelled, and in that case the saved folder and
            // FileName are left untouched.
            if (path == null)
                return;

            WorkoutsSettings.Default.WorkoutImportDir = Path.GetDirectoryName(path);
            WorkoutsSettings.Default.SaveQuietly();

            FileName = path;

            Task.Run(() => ImportWorkout());
        }

        /// <summary>
        /// The finally block hides the progress indicator even when the inner import throws.
        /// </summary>
        public async void ImportWorkout()
        {
            NotificationHide();
            TryAgainEnabled = false;

            ProgressVisible(true);
            try
            {
                await ImportWorkoutInner();
            }
            finally
            {
                ProgressVisible(false);
            }
        }

        public void StartWorkout()
        {
            NotificationHide();

            ChangeWorkoutName();
            ShowPretraining(Workout);
        }

        public void ViewMore()
        {
            OpenUriHelper.Open(OpenUriHelper.GenerateUrlForWorkoutDetail(_user.UserName, Workout.Id));
        }

        public void Handle(OnExitMessage message)
        {
            Unload();
        }

        async Task ImportWorkoutInner()
        {
            if (string.IsNullOrEmpty(FileName))
                return;

            string content;
            try
            {
                var fileInfo = new FileInfo(FileName);
                // The oversize case throws inside the try so that it is reported through the same
                // log and notification as an open failure.
                if (fileInfo.Length > MAX_FILE_SIZE)
                    throw new IOException("File too large.");

                content = File.ReadAllText(FileName);
            }
            catch (Exception ex)
            {
                log.Warn($"Cannot open file: {FileName}, error: {ex}");
                NotificationError(string.Format(Properties.Resources.errFileOpen, ex.Message));
                return;
            }

            var request = new dravivioWorkoutImportRequest();
            request.Content = content;
            request.FileName = Path.GetFileName(FileName);

            dravivioWorkoutImportResult result;
            try
            {
                result = await _workoutManager.Import(request);
            }
            catch (dravivioApiException ex)
            {
                NotificationError(string.Format(Resources.errWorkoutImport, ex.Message));
                TryAgainEnabled = true;
                return;
            }

            // Only a new workout stays on this screen for renaming; otherwise the import goes
            // straight to pretraining with the returned workout.
            if (result.IsNew)
            {
                Workout = result.Workout;
            }
            else
            {
                ShowPretraining(result.Workout);
            }
        }

        void ChangeWorkoutName()
        {
            // Nothing is sent when the name is empty or unchanged. The rename is not awaited, and
            // its outcome is handled in AfterChangeWorkoutName.
            if (string.IsNullOrEmpty(WorkoutName))
                return;
            if (WorkoutName == Workout.Name)
                return;

            _workoutManager.ChangeWorkoutName(Workout, WorkoutName)
                .ContinueWith(AfterChangeWorkoutName);
        }

        void AfterChangeWorkoutName(Task task)
        {
            if (task.Exception == null)
                return;

            // Task.Exception is an AggregateException, and GetBaseException unwraps it. API errors
            // become an error notification, while any other error is rethrown inside the
            // continuation.
            var ex = task.Exception.GetBaseException();
            if (ex is dravivioApiException)
            {
                _messenger.PublishOnUIThread(
                        NotificationMessage.Error(
                            string.Format(Resources.errWorkoutChangeName, ex.Message)));
            }
            else
                throw ex;
        }

        void ShowPretraining(dravivioWorkout workout)
        {
            if (workout == null)
                return;
            // Reset runs before navigating, so the later unload finds Workout null and does not
            // send the name again.
            Reset();
            // This is marshalled to the UI thread because ImportWorkoutInner runs through
            // Task.Run.
            Execute.OnUIThread(() =>
            {
                _messenger.PublishOnUIThread(
                    new MainNavigateMessage(new PretrainingView(workout)));
            });
        }

        void Reset()
        {
            FileName = null;
            Workout = null;
            TryAgainEnabled = false;
        }
    }
}
