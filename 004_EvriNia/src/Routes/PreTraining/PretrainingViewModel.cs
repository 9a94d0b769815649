/*
 * Drives the screen shown before a route training starts: it answers route queries, keeps the
 * real-partner option in step with the AR setting, prefetches the AR file and multiplayer server
 * info, and starts the training itself. The constructor resolves services from IoC and builds the
 * route and partner-goal child view models. DoLoad creates the window holder and starts the
 * prefetches, and the UseNewUI and UseNewUIAll setters repeat them when a preference changes. On a
 * StartRouteTrainingRequest, Handle runs a chain of checks, any of which can abort. It then starts
 * either an AR training or a profile training, which gets one window or one window per screen when
 * real partners are chosen.
 */
namespace EvriNia.Routes.PreTraining
{
    using System;
    using System.ComponentModel;
    using System.Reflection;
    using Caliburn.Micro;
    using Controls;
    using alroVel;
    using alroVel.Activity;
    using alroVel.AR;
    using alroVel.Route;
    using alroVel.Route.RouteVideo;
    using alroVel.Training.VirtualPartner;
    using alroVel.User;
    using log4net;
    using Main;
    using Messages;
    using Properties;
    using Sydenor.Translations;
    using Resources = EvriNia.Routes.Resources;
    using Training;
    using AR;
    using System.Collections.Generic;
    using RealPartners;
    using EvriNia.Routes.Training;
    using System.Linq;
    using EvriNia.Training;
    using alroVel.Training.Profile;

    /// <summary>
    /// Also handles CurrentRouteRequestMessage, so other view models such as the virtual partners
    /// dialog can learn which route is being prepared.
    /// </summary>
    public class PretrainingViewModel : PretrainingViewModelBase, IHandle<CurrentRouteRequestMessage>, IHandle<StartRouteTrainingRequest>, ICanGoBack
    {
        /// <summary>
        /// Logger used for the start-of-training summaries and for the AR and offline-mode
        /// diagnostics in Handle.
        /// </summary>
        private static readonly log4net.ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());


        /// <summary>
        /// Current route overview
        /// </summary>
        private readonly dravivioRouteOverview _route;

        private readonly dravivioRouteManager _routeManager;

        private readonly dravivioActivityManager _activityManager;

        private readonly dravivioApplicationBackend _appBackend;

        private readonly RouteService _routeService;

        private readonly DialogService _dialogService;

        private readonly RideSettings rideSettings;

        private readonly dravivioRouteVideoManager videoManager;

        private readonly MultiplayerServerInfoDownloader serverInfoDownloader;

        /// <summary>
        /// Last downloaded route
        /// </summary>
        private dravivioRoute _fullRoute;

        /// <summary>
        /// Pretraining route
        /// </summary>
        private readonly PretrainingRouteViewModel _pretrainingRouteViewModel;
        private readonly PartnerGoalListViewModel _partnerGoalList;

        /// <summary>
        /// Active AR training
        /// </summary>
        private ARRouteTraining arTraining;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="route">route overview</param>
        public PretrainingViewModel(dravivioRouteOverview route)
        {
            // Every later member dereferences _route, so a null route is rejected before any
            // service is resolved.
            Preconditions.CheckArgumentNotNull(route, "route");
            _route = route;
            _routeManager = IoC.Get<dravivioRouteManager>(null);
            _activityManager = IoC.Get<dravivioActivityManager>(null);
            _appBackend = IoC.Get<dravivioApplicationBackend>(null);
            _routeService = IoC.Get<RouteService>(null);
            _dialogService = IoC.Get<DialogService>();
            rideSettings = Properties.RideSettings.Default;
            videoManager = IoC.Get<dravivioRouteVideoManager>(null);
            serverInfoDownloader = IoC.Get<MultiplayerServerInfoDownloader>(null);
            // The route child view model gets the base class's TrainerCheck, which is the same
            // check Handle calls through TrainerCheck.CheckTrainer before starting.
            _pretrainingRouteViewModel = new PretrainingRouteViewModel(TrainerCheck, route);
            // The challenge checker is told whether the route is premium before Handle later
            // awaits PretrainingChecker.Check.
            PretrainingChecker.Premium = _route.Premium;

            // Captured in a local so the factory lambda below offers virtual partners only for
            // non-local routes.
            var showVirtualPartners = !route.IsLocal;
            _partnerGoalList = new PartnerGoalListViewModel(_user, 3,
                () => new PartnerGoalSelectViewModel { ShowVirtualPartners = showVirtualPartners });

            // Subscribed so the route view model learns whenever the chosen partners change.
            _partnerGoalList.PropertyChanged += _partnerGoalList_PropertyChanged;
        }

        private void _partnerGoalList_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of Partners matters. Null slots, or slots without a view model, are
            // skipped, and the flag is true as soon as any slot holds a RealPartnerViewModel.
            if (e.PropertyName.Equals(nameof(PartnerGoalListViewModel.Partners)))
            {
                _pretrainingRouteViewModel.RealPartnerSelected = _partnerGoalList.Partners
                    .Any(p => p != null && p.PartnerViewModel != null && p.PartnerViewModel is RealPartnerViewModel);
            }
        }

        /// <summary>
        /// Is new UI enabled?
        /// </summary>
        public bool NewUIEnabled => !_route.IsLocal;

        /// <summary>
        /// User preference about AR tarining.
        /// </summary>
        public bool UseNewUI
        {
            get => rideSettings.UseNewUI;
            set
            {
                // The equality guard keeps an unchanged value from re-saving settings and
                // restarting the downloads.
                if (UseNewUI == value) return;
                rideSettings.UseNewUI = value;
                NotifyOfPropertyChange(nameof(UseNewUI));
                // The setting is saved before the refresh calls run, which read the new value
                // through UseARTraining and UseNewUI.
                rideSettings.SaveQuietly();
                SetShowRealPartners();
                StartServerInfoDownload();
                StartRefreshArFile();
            }
        }

        /// <summary>
        /// User preference about AR tarining.
        /// </summary>
        public bool UseNewUIAll
        {
            get => rideSettings.UseNewUIAll;
            set
            {
                // Unlike UseNewUI, this setter does not refresh the AR file, because
                // StartRefreshArFile does not depend on UseNewUIAll.
                if (UseNewUIAll == value) return;
                rideSettings.UseNewUIAll = value;
                NotifyOfPropertyChange(nameof(UseNewUIAll));
                rideSettings.SaveQuietly();
                SetShowRealPartners();
                StartServerInfoDownload();
            }
        }

        /// <summary>
        /// Partner goals
        /// </summary>
        public PartnerGoalListViewModel PartnerGoalList => _partnerGoalList;

        /// <summary>
        /// Go back listener
        /// </summary>
        public GoBackAction GoBackAction { get; set; }

        /// <summary>
        /// Pretraining route
        /// </summary>
        public PretrainingRouteViewModel PretrainingRouteViewModel => _pretrainingRouteViewModel;

        /// <summary>
        /// Are we starting AR training?
        /// </summary>
        bool UseARTraining
        {
            get
            {
                // Example: on a non-local route with UseNewUI on and UseNewUIAll off, the result
                // is true only if the route itself is AR. On a local route it is always false.
                bool routeForcesAR = _route.IsAR;

                return NewUIEnabled && UseNewUI && (UseNewUIAll || routeForcesAR);
            }
        }

        /// <summary>
        /// Set last route
        /// </summary>
        /// <param name="route">last downloaded route</param>
        public void SetFullRoute(dravivioRoute route)
        {
            // The cached route is reused by Handle only when its Id matches the current overview's
            // ID; otherwise it is downloaded again.
            _fullRoute = route;
        }

        public void Handle(CurrentRouteRequestMessage message)
        {
            // Replies with the overview this screen was built for. VirtualPartnersDialogViewModel
            // uses it to set its route name and search records.
            _messenger.PublishOnUIThread(new CurrentRouteResponseMessage(_route));
        }

        /// <summary>
        /// Created in DoLoad, reset before each profile training, and disposed in DoUnload. It
        /// collects every window made by CreateWindow.
        /// </summary>
        private RouteTrainingWindowsHolder _windowsHolder;

        /// <summary>
        /// Handle start route
        /// </summary>
        /// <param name="message">request</param>
        public async void Handle(StartRouteTrainingRequest message)
        {
            // Remove notification
            NotificationHide();

            // A leftover AR training is unhooked before Stop, so ArTraining_Exited does not run
            // for it and clear the field or restart the server-info download.
            if (arTraining != null)
            {
                log.Error("Start - AR training exists.");
                arTraining.Exited -= ArTraining_Exited;
                arTraining.Stop();
                arTraining = null;
            }

            // Check basic route data
            if (!_route.HasVideo && !_route.HasGps)
            {
                // A route needs at least video or GPS data to be ridden.
                NotificationError(Resources.errRouteNoGpsNoVideo);
                return;
            }

            // Race flag
            bool race = message.Race;
            // A limited user who asked for a race is asked what to do: Cancel aborts, and "start
            // training" continues with race turned off.
            if (race && _user.IsLimited)
            {
                // User is excluded from race because of his login state
                if (!ShowUserExcludedFromRaceDialog())
                {
                    return; // Cancel Training
                }
                else
                {
                    race = false; // Start Non-Race training
                }
            }

            // Base challenge check
            if (!await PretrainingChecker.Check(false))
            {
                return;
            }

            // Trainer check
            if (!TrainerCheck.CheckTrainer())
            {
                return;
            }

            // Check virtual partners
            var partners = _partnerGoalList.GetSelectedPartners();
            // Selected partners are split by type. Anything that is neither a VirtualPartnerHolder
            // nor an IRealPartner is dropped.
            List<VirtualPartnerHolder> virtualPartners = partners.OfType<VirtualPartnerHolder>().ToList();
            List<IRealPartner> realPartners = partners.OfType<IRealPartner>().ToList();

            // Check real partners
            if (!_partnerGoalList.CheckRealPartners(realPartners, false))
            {
                return;
            }

            // Check route was downloaded
            if (_fullRoute == null || _fullRoute.Id != _route.ID)
            {
                _fullRoute = await _routeService.GetOrDownloadRoute(_route);
                if (_fullRoute == null) return;
            }

            // Synchronize route data
            if (!_route.IsLocal)
            {
                // Only routes that are not local are synchronized.
                await _routeService.SynchronizeRoute(_fullRoute);
            }

            // UseARTraining is evaluated again here, so a settings change since load decides which
            // path runs.
            if (UseARTraining)
            {
                // AR checks
                ARSystemChecker arSystemChecker = new ARSystemChecker();
                if (!arSystemChecker.Check())
                {
                    return;
                }

                // Video checks
                if (!_pretrainingRouteViewModel.CheckDownloadedVideoCompatibility(true))
                {
                    return;
                }

                // AR file check
                if (_route.IsAR)
                {
                    // An AR file is required only for AR routes. A failed download shows an error
                    // and stops the start.
                    var arFileRoute = await _routeService.GetOrDownloadARFile(_route);

                    if (arFileRoute == null)
                    {
                        NotificationError(Routes.arFileDownloadError + " " + Properties.Resources.errInternetTryAgain);

                        // Dont allow AR without AR file
                        return;
                    }
                }

                // Get server info
                MultiplayerServerInfo serverInfo = await serverInfoDownloader.GetResult();
                if (serverInfo == null)
                    log.Info("Failed to download multiplayer server info - offline mode.");

                log.Info($"AR training init: route: {_route.ID}, race: {race}, video: {_pretrainingRouteViewModel.VideoTypeSelection}, " +
                    $"#v. partners: {virtualPartners.Count}");

                // Start AR training
                arTraining = new ARRouteTraining(serverInfo,
                    _user, _fullRoute, virtualPartners,
                    _pretrainingRouteViewModel.VideoTypeSelection, race);

                // Subscribed before StartAR, so an exit is seen and the field cleared.
                arTraining.Exited += ArTraining_Exited;
                try
                {
                    arTraining.StartAR(Helper.ScreenInfo.Selected);
                }
                catch (VTException e)
                {
                    // If StartAR throws a VTException, the field is cleared and the message is
                    // shown as an error notification.
                    arTraining = null;
                    _messenger.PublishOnUIThread(NotificationMessage.Error(e.Message, this));
                }
            }
            else
            {
                // Video checks - e.g. do not start training with SVP incompatible with forced video type
                if (!_pretrainingRouteViewModel.CheckDownloadedVideoCompatibility(false))
                {
                    return;
                }

                log.Info($"Route training init: route: {_route.ID}, race: {race}, video: {_pretrainingRouteViewModel.VideoTypeSelection}, " +
                    $"#v. partners: {virtualPartners.Count}, #r. partners: {realPartners.Count}");

                // Create training
                dravivioTrainingProfile training = CreateTraining(_fullRoute, race);

                // The holder is reset before CreateWindow adds this training's windows to it.
                _windowsHolder.Reset();

                // No real partners gives one window. With any real partners, windows are laid out
                // per screen.
                if (realPartners.Count == 0)
                {
                    CreateSingleScreenTraining(training, virtualPartners);
                }
                else
                {
                    CreateMultiScreenTraining(training, realPartners, virtualPartners);
                }
            }
        }


        protected override void DoLoad()
        {
            base.DoLoad();
            // A new holder is created on every load, so DoUnload's Dispose and Handle's Reset work
            // on the holder of the current load.
            _windowsHolder = new RouteTrainingWindowsHolder();
            // Starts the AR file refresh and server-info prefetch as soon as the screen loads, so
            // Handle can usually await finished work.
            StartRefreshArFile();
            SetShowRealPartners();
            StartServerInfoDownload();
        }

        protected override void DoUnload()
        {
            base.DoUnload();
            // Close TrainingWindows
            _windowsHolder.Dispose();
        }

        private void SetShowRealPartners()
        {
            // Real partners are offered only when the profile path will run, since the AR path
            // ignores them.
            _partnerGoalList.SetShowRealPartners(!UseARTraining);
        }

        private bool ShowUserExcludedFromRaceDialog()
        {
            string[] buttons = new string[] { Resources.btnCancel, Resources.btnStartTraining };
            string answer = _dialogService.ShowMessageDialog(buttons, Routes.userExcludedFromRace, General.userExcludedCannotRegisterTitle);
            // Returns true only when the start-training button text comes back. Any other answer
            // counts as cancel.
            return answer == Resources.btnStartTraining;
        }

        /// <summary>
        /// The logged user becomes the first local member and each real partner another, with
        /// virtual partners added after. The main window on the selected screen also lists the
        /// partners on that screen, and each partner on another screen gets its own window there.
        /// </summary>
        private void CreateMultiScreenTraining(dravivioTrainingProfile training, List<IRealPartner> realPartners, List<VirtualPartnerHolder> virtualPartners)
        {
            // Create training members
            var localMembers = new List<dravivioTrainingProfileLocalUser>();
            var localMemberWindows = new List<dravivioTrainingProfileLocalUser>();

            dravivioTrainingProfileLocalUser member = new dravivioTrainingProfileLocalUser(training, _user, _activityManager);
            localMembers.Add(member);
            foreach (var rp in realPartners)
            {
                var partner = new dravivioTrainingProfileLocalUser(training, rp.User, _activityManager);
                localMembers.Add(partner);
            }

            // Add members
            foreach (var m in localMembers)
            {
                training.AddMember(m);
            }

            // Add virtual partners
            if (virtualPartners.Count > 0)
            {
                foreach (VirtualPartnerHolder vp in virtualPartners)
                {
                    training.AddMember(new dravivioTrainingProfileVirtualPartner(training, vp));
                }
            }

            // Create main window
            Helper.ScreenInfo mainScreen = Helper.ScreenInfo.Selected;

            foreach (var rp in realPartners)
            {
                if (mainScreen.Equals(rp.Screen))
                {
                    // Single expects exactly one local member per partner user and throws
                    // InvalidOperationException otherwise. Example: screens A (selected) and B,
                    // partner P1 on A and P2 on B. P1 goes into the main window's list and P2 gets
                    // a window on B.
                    localMemberWindows.Add(localMembers.Single(m => m.User == rp.User));
                }
            }

            var view = new ProfileTrainingView(member, _pretrainingRouteViewModel.VideoTypeSelection, true, true, localMemberWindows);
            CreateWindow(view, null);

            // Create real partner windows
            foreach (var rp in realPartners)
            {
                if (!mainScreen.Equals(rp.Screen))
                {
                    CreateWindowForRealPartner(localMembers.Single(m => m.User == rp.User), rp.Screen.Screen);
                }
            }
        }

        private void CreateSingleScreenTraining(dravivioTrainingProfile training, List<VirtualPartnerHolder> virtualPartners)
        {
            // Single-screen training adds the logged user, then every virtual partner, and opens
            // one window with a null screen.
            dravivioTrainingProfileLocalUser member = new dravivioTrainingProfileLocalUser(training, _user, _activityManager);
            training.AddMember(member);

            foreach (VirtualPartnerHolder vp in virtualPartners)
            {
                dravivioTrainingProfileVirtualPartner partner = new dravivioTrainingProfileVirtualPartner(training, vp);
                training.AddMember(partner);
            }

            var view = new ProfileTrainingView(member, _pretrainingRouteViewModel.VideoTypeSelection, true, false, null);
            CreateWindow(view, null);
        }

        private void CreateWindowForRealPartner(dravivioTrainingProfileLocalUser realPartner, System.Windows.Forms.Screen screen)
        {
            // Opens a partner's own view on the given screen, in the same video type as the main
            // view.
            var view = new ProfileTrainingView(realPartner, _pretrainingRouteViewModel.VideoTypeSelection, false, true);
            CreateWindow(view, screen);
        }

        /// <summary>
        /// Create and open window for given view
        /// </summary>
        /// <param name="view">training view</param>
        /// <param name="screen">Screen to open window on</param>
        private void CreateWindow(ProfileTrainingView view, System.Windows.Forms.Screen screen)
        {
            // The menu binds to the same ProfileTrainingViewModel that the view uses.
            var menu = new Training.TrainingMenuView(view.GetBindModel<ProfileTrainingViewModel>());

            var window = TrainingWindow.CreateWindow(Resources.txtProfileTrainingWindowTitle, view, menu, screen);

            // Added to the holder before being shown, so DoUnload's Dispose also covers this
            // window.
            _windowsHolder.Add(window);
            window.ShowWindow();
        }

        private dravivioTrainingProfile CreateTraining(dravivioRoute route, bool race)
        {
            dravivioTrainingProfile training = new dravivioTrainingProfile(route, race);

            // The backend learns about the training right after it is constructed and before
            // members are added.
            _appBackend.SetTraining(training);

            return training;
        }

        /// <summary>
        /// Tell RouteService to refresh ar file
        /// </summary>
        private void StartRefreshArFile()
        {
            // Only AR routes with the new UI on need an AR file refreshed.
            if (!_route.IsAR || !UseNewUI) return;
            _routeService.StartRefreshArFile(_route);
        }

        /// <summary>
        /// Tell MultiplayerServerInfoDownloader to refresh server info
        /// </summary>
        private void StartServerInfoDownload()
        {
            // Server info is prefetched only when the next start would use AR, and it is keyed by
            // the route ID.
            if (!UseARTraining) return;
            serverInfoDownloader.StartGetRoute(_route.ID);
        }

        private void ArTraining_Exited(ARRouteTrainingBase sender, object args)
        {
            // After an AR training exits, the field is cleared and server info is fetched again
            // for the next start.
            arTraining = null;
            StartServerInfoDownload();
        }

        public void GoBack()
        {
            // GoBackAction must be set before GoBack is called; if it is null, a
            // NullReferenceException is thrown.
            GoBackAction.GoBack();
        }
    }
}
