/*
 * Prepares one workout before training and launches it. The constructor resolves the video source:
 * streamed workouts read the stored streaming preference, and others look up a local video
 * remembered for this workout. Chosen video paths persist in WorkoutsSettings.SelectedVideos as
 * "path;workoutId" entries, and the streaming choice persists in the application settings. On
 * StartWorkoutMessage, a chain of checks runs, then a training is created and registered with the
 * backend. Either one window or one window per partner screen is then opened and tracked by the
 * windows holder.
 */
using alroVel.User;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using alroVel;
using alroVel.Activity;
using alroVel.Workout;
using alroVel.Training.Workout;
using EvriNia.Workouts.Training;
using log4net;
using EvriNia.Main;
using EvriNia.Training;
using System.Windows.Forms;
using Caliburn.Micro;
using EvriNia.Controls;
using EvriNia.Routes.PreTraining;
using Action = System.Action;
using EvriNia.Routes.PreTraining.RealPartners;
using EvriNia.Properties;
using System.Collections.Specialized;
using EvriNia.Helper;


namespace EvriNia.Workouts
{
    public class PretrainingViewModel : PretrainingViewModelBase, ICanGoBack, IHandle<StartWorkoutMessage>

    {
        private dravivioWorkout _workout;

        /// <summary>
        /// Local video for this workout. It is null when none is remembered, when the stored file
        /// is missing, or when the workout needs streaming.
        /// </summary>
        private string _fullVideoPath;

        private bool _enableVideoStream;

        private readonly PartnerGoalListViewModel partnerGoalList;
        private readonly DialogService dialogService;
        private readonly dravivioUser user;
        private readonly dravivioActivityManager activityManager;
        /// <summary>
        /// Holds the training windows opened by this model; Handle resets it before opening a new
        /// set.
        /// </summary>
        private readonly TrainingWindowsHolder _windowsHolder = new TrainingWindowsHolder();
        static readonly log4net.ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());

        public PretrainingViewModel(dravivioWorkout workout)
        {

            Preconditions.CheckArgumentNotNull(workout, "workout");

            _workout = workout;

            user = IoC.Get<alroVel.dravivioApplicationBackend>().LoggedUser;
            activityManager = IoC.Get<dravivioActivityManager>();
            dialogService = IoC.Get<DialogService>();

            // Passes the workout's premium flag to the checker before Handle runs its checks.
            PretrainingChecker.Premium = _workout.Premium;

            // Streamed workouts copy the stored preference straight into the field. This bypasses
            // the setter, so nothing is saved back. The local-video lookup is skipped, which
            // leaves _fullVideoPath null.
            if (_workout.VideoStreamRequired)
            {
               _enableVideoStream = EvriNia.Properties.Settings.Default.EnablePremiumContentStream;
            }
            else
            {
                _fullVideoPath = FindVideoFile();
            }

            // Caps the partner screens at three: with four monitors screenCount is 3, and with one
            // monitor it is 1.
            int screenCount = Math.Min(System.Windows.Forms.Screen.AllScreens.Length, 3);

            // The factory builds each partner selector with virtual partners hidden.
            partnerGoalList = new PartnerGoalListViewModel(_user, screenCount, 
                () => new PartnerGoalSelectViewModel {ShowVirtualPartners = false});

        }
        
        public dravivioWorkout Workout
        {
            get { return _workout; }
        }

        public PartnerGoalListViewModel PartnerGoalList
        {
            get { return partnerGoalList; }
        }

        public bool EnableVideoStream
        {
            get { return _enableVideoStream; }
            set
            {
                // Only a real change notifies and saves, so setting the same value writes nothing.
                if (_enableVideoStream != value)
                {
                    _enableVideoStream = value;
                    NotifyOfPropertyChange("EnableVideoStream");
                    SaveEnableVideoStream();
                }
            }
        }

        public string VideoName {
            get
            {
                // For example, a path ending in "ride.mp4" gives "ride"; with no path, the
                // localized select-video prompt is shown instead.
                if (!string.IsNullOrEmpty(_fullVideoPath))
                {
                    return Path.GetFileNameWithoutExtension(_fullVideoPath);
                }
                return Resources.txtSelectVideo;
            }
        }

        public string FullVideoPath
        {
            get { return _fullVideoPath; }
            set
            {

                _fullVideoPath = value;

                // Removes the first stored entry for this workout before adding the new one, so
                // repeated choices replace rather than accumulate. Breaking right after Remove
                // stops enumeration of the modified collection.
                if (WorkoutsSettings.Default.SelectedVideos == null)
                {
                    WorkoutsSettings.Default.SelectedVideos = new StringCollection();
                }
                else
                {
                    foreach (var i in WorkoutsSettings.Default.SelectedVideos)
                    {
                        var data = i.Split(';');
                        if (int.Parse(data[1]) == Workout.Id)
                        {
                            WorkoutsSettings.Default.SelectedVideos.Remove(i);
                            break;
                        }
                    }
                }


                // A null or empty path, as from DeleteVideo, leaves the workout with no entry.
                // Otherwise, for example, workout 12 with ride.mp4 stores "ride.mp4;12", with the
                // full path in practice.
                if (!string.IsNullOrEmpty(_fullVideoPath))
                {
                    WorkoutsSettings.Default.SelectedVideos.Add(string.Format("{0};{1}", _fullVideoPath, Workout.Id));
                }
       
                WorkoutsSettings.Default.SaveQuietly();

                // HasVideo and VideoName derive from the path, so both are announced after every
                // change.
                NotifyOfPropertyChange(() => HasVideo);
                NotifyOfPropertyChange(() => VideoName );
            }
        }

        public bool HasVideo
        {
            get
            {
                return !string.IsNullOrEmpty(_fullVideoPath);
            }
        }

        public GoBackAction GoBackAction { get; set; }
        public void GoBack()
        {
            GoBackAction.GoBack();
        }

        public void ChooseVideo()
        {
            var path = dialogService.OpenVideoDialog();
            // Any path that is not an existing file leaves the current video unchanged.
            if (File.Exists(path))
            {
                FullVideoPath = path;
            }
        }

        public void DeleteVideo()
        {
            // Clearing through the setter also drops the stored entry and saves.
            FullVideoPath = null;
        }

        /// <summary>
        /// Checks run in order, and any failure ends the start: first the pretraining check, then
        /// the trainer selection, then the selected real partners, where one partner may share the
        /// user's screen. Only after all of them pass is the training created.
        /// </summary>
        public async void Handle(StartWorkoutMessage message)
        {
            NotificationHide();

            if (! await PretrainingChecker.Check(false))
                return;

            // Check if trainer is selected
            if (!TrainerCheck.CheckTrainer())
                return;

            // Check real partners
            List<IRealPartner> realPartners = partnerGoalList.GetSelectedPartners().OfType<IRealPartner>().ToList();
            if (!this.partnerGoalList.CheckRealPartners(realPartners, oneMayShareScreen: true))
                return;

            log.Info($"Workout training init: workout: {Workout.Id}, video: {_fullVideoPath}, #real partners: {realPartners.Count}");

            var training = CreateTraining(_workout);

            // Resets the holder before the new windows are added to it.
            _windowsHolder.Reset();

            // && binds tighter than ||, so one window is used either with no partners or with
            // exactly one partner on the selected screen. For example, one partner on another
            // screen, or two partners, goes to CreateMultiScreenTraining.
            if (realPartners.Count == 0 || realPartners.Any(r => r.Screen.Screen == ScreenInfo.SelectedScreen) && realPartners.Count == 1)
            {
                CreateSingleScreenTraining(training, realPartners);
            }
            else
            {
                CreateMultiScreenTraining(training, realPartners);
            }
        }

        private string FindVideoFile()
        {
            // Returns the path of the first entry whose id field parses and equals this workout's
            // id, provided that file still exists. A missing file ends the search with null
            // instead of looking at later entries. Entries with a non-numeric id are skipped.
            if (WorkoutsSettings.Default.SelectedVideos != null)
            {
                foreach (var i in WorkoutsSettings.Default.SelectedVideos)
                { 
                    var data = i.Split(';');
                    int workoutId;
                    if (int.TryParse(data[1], out workoutId))
                    {
                        if (workoutId == Workout.Id)
                        {
                            var path = data[0];
                            if (File.Exists(path))
                                return path;
                            else
                                break;
                        }
                    }
                }
            }
            return null;
        }

        private void CreateMultiScreenTraining(dravivioTrainingWorkout training, List<IRealPartner> realPartners)
        {
            // The main user comes first, followed by one local user per real partner; each partner
            // gets a file-based activity manager for its own user.
            var users = new List<dravivioTrainingWorkoutLocalUser>();
            var mainUser = new dravivioTrainingWorkoutLocalUser(training, user, activityManager);
            users.Add(mainUser);

            foreach (var realPartner in realPartners)
            {
                var partnerActivityManager = new dravivioActivityFileBasedManager(realPartner.User);
                var partnerUser = new dravivioTrainingWorkoutLocalUser(training, realPartner.User, partnerActivityManager);
                users.Add(partnerUser);
            }
            
            var screenInfo = ScreenInfo.Selected;


            dravivioTrainingWorkoutLocalUser video = null;
            // If a partner sits on the selected screen, that partner's training user is passed to
            // the main window's TrainingViewModel as its last argument. With no partner there, it
            // stays null.
            if (realPartners.Any(rp => rp.Screen.Screen == ScreenInfo.SelectedScreen))
                video = users.Single(m => m.User == realPartners.First(rp => rp.Screen.Screen == ScreenInfo.SelectedScreen).User);


            // All members are added to the training before any window is created.
            foreach (var partner in users)
            {
                training.AddMember(partner);
            }

            foreach (var realPartner in realPartners)
            {
                // Each partner whose screen info differs from the selected one gets a separate
                // window on its own screen.
                if (!screenInfo.Equals(realPartner.Screen))
                {
                    CreateWindowForRealPartner(users.Single(m => m.User == realPartner.User), realPartner.Screen.Screen);
                }
            }

            var view = new TrainingView(new TrainingViewModel(mainUser, _fullVideoPath, true, EnableVideoStream, video));

            CreateWindow(view, screenInfo.Screen);
        }

        private void CreateSingleScreenTraining(dravivioTrainingWorkout training, List<IRealPartner> realParnters)
        {
            // SingleOrDefault picks the partner on the selected screen. With no partners it yields
            // null, and only the main user joins the training.
            var realPartner = realParnters.SingleOrDefault(r => r.Screen.Screen == ScreenInfo.SelectedScreen);

            var partnerActivityManager = (realPartner != null)? new dravivioActivityFileBasedManager(realPartner.User) : null;

            var partnerUser = (realPartner != null)? new dravivioTrainingWorkoutLocalUser(training, realPartner.User, partnerActivityManager) : null;

            var mainUser = new dravivioTrainingWorkoutLocalUser(training, user, activityManager);

            training.AddMember(mainUser);

            if (partnerUser != null)
                training.AddMember(partnerUser);

            var view = new TrainingView(new TrainingViewModel(mainUser, _fullVideoPath, true, EnableVideoStream, partnerUser));

            // No screen is given for the single window, unlike the per-screen windows of the
            // multi-screen path.
            CreateWindow(view, null);

        }

        private void CreateWindowForRealPartner(dravivioTrainingWorkoutLocalUser realPartner, Screen screen)
        {
            // Partner windows get the same video path but pass false for streaming and null for
            // the last argument.
            var view = new TrainingView(new TrainingViewModel(realPartner, _fullVideoPath, false, false, null));
           
            CreateWindow(view, screen);
        }

        private void CreateWindow(TrainingView view, Screen screen)
        {
            // Each window is registered with the holder before it is shown.
            var window = TrainingWindow.CreateWindow(Resources.txtTrainingTitle, view, new TrainingMenuView(), screen);

            _windowsHolder.Add(window);

            window.ShowWindow();  
        }

        private dravivioTrainingWorkout CreateTraining(dravivioWorkout workout)
        {
            if (workout == null)
                throw new ArgumentNullException("workout");
            
            var training = new dravivioTrainingWorkout(workout);
            
            // Registers the new training with the application backend before any member is added.
            IoC.Get<alroVel.dravivioApplicationBackend>().SetTraining(training);

            return training;
        }

        private void SaveEnableVideoStream()
        {
            // Persists the flag so that the next pretraining of a streamed workout starts with it.
            Properties.Settings.Default.EnablePremiumContentStream = EnableVideoStream;
            Properties.Settings.Default.SaveQuietly();
        }

    }
}
