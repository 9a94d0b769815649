/*
 * Runs the ride screen for a profile training. The constructor builds a ProfileTrainingViewModel,
 * decides whether video is shown, wires up the map browser, video player, start, split, partner
 * and altitude-chart panels, and then subscribes to size and model changes. The model's ViewMode
 * drives UpdateViewMode, which picks what fills the primary area, whether video plays and what the
 * secondary view shows. Size changes move or shrink the altitude charts and show or hide the
 * secondary view and mini graph by comparing the window height with the right panel. Map callbacks
 * pass script calls and URLs to the browser, and a WindowClosing message removes subscriptions and
 * handlers.
 */
using Caliburn.Micro;
using alroVel;
using alroVel.Device;
using alroVel.Route.RouteVideo;
using alroVel.Training;
using alroVel.Training.Member;
using alroVel.Training.Profile;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using EvriNia.Controls;
using EvriNia.Controls.Video;
using EvriNia.Helper;
using EvriNia.Properties;
using EvriNia.Routes.GoogleMapsComponent;
using EvriNia.Routes.Messages;
using EvriNia.Training;

namespace EvriNia.Routes.Training
{
    /// <summary>
    /// Interaction logic for ProfileTrainingView.xaml
    /// </summary>
    public partial class ProfileTrainingView : TrainingViewBase,
        IHandle<TrainingMessage>,
        IHandle<ShowRouteVideoChangeMessage>
    {
        private const double CURSOR_IDLE_TIME = 20;
        private DateTime lastChange = DateTime.Now;

        private readonly ProfileTrainingViewModel model;
        private readonly TrainingVideoPlayerController videoPlayerController;

        private dravivioTrainingProfile _training;
        private bool multipleAltCharts;
        private readonly bool hasVideo;
        private bool trainerSupportGear;

        private Control _altitudeChartDetail;
        private bool _multipleAltChartsCompact;

        private bool settingsShowVideo = true;

        public ProfileTrainingView(
            dravivioTrainingProfileLocalUser member,
            VideoTypeSelection videoTypeSelection, 
            bool primaryWindow = true, 
            bool realPartnersRide = false,
            List<dravivioTrainingProfileLocalUser> realPartnersNoScreen = null) : base(member)
        {
            trainerSupportGear = member.User.DeviceManager.Trainer.SupportGearing;

            _training = member.ProfileTraining;
            // Several altitude charts appear only when a non-empty list of partners without their
            // own screen is passed; a null or empty list keeps the single detail chart.
            multipleAltCharts = realPartnersNoScreen != null && realPartnersNoScreen.Count > 0;
            // Video needs a selected video type, plus one of three things: a local video, the
            // primary window, or the multi-ride stream setting.
            hasVideo = videoTypeSelection.IsSelected() && (videoTypeSelection.IsLocal() || primaryWindow || RideSettings.Default.EnableMultiRideStream);

            model = new ProfileTrainingViewModel(member, map, hasVideo, primaryWindow, realPartnersRide);
            
            VTBind.BindModel(this, model);
            InitializeComponent();

            if (model.HasGps)
            {
                InitBrowser();
            }

            if (this.hasVideo)
            {
                dravivioRouteVideoManager routeVideoManager = IoC.Get<dravivioRouteVideoManager>();
                // videoPlayerController is created only here, so it stays null without video, and
                // SetVideoPlayerEnabled checks for that.
                videoPlayerController = new TrainingVideoPlayerController(this.videoPlayer, member, routeVideoManager, videoTypeSelection);
                model.VideoPlayer = this.videoPlayer;

                // Manual loaded and unloaded behaviour stops the player from starting or stopping
                // by itself when it enters or leaves the visual tree; playback is left to the
                // controller.
                videoPlayer.LoadedBehavior = WPFMediaKit.DirectShow.MediaPlayers.MediaState.Manual;
                videoPlayer.UnloadedBehavior = WPFMediaKit.DirectShow.MediaPlayers.MediaState.Manual;
            }
            else
            {
                // Without video the player box is taken out of the tree, so no layout slot stays
                // reserved for it.
                UIHelper.RemoveFromParent(videoPlayerBox);
            }

            if (this.hasVideo && this.model.HasGps)
            {
                // Only when both browser and video exist can the secondary view swap between them;
                // otherwise HasSwappableContent stays false and UpdateViewMode hides the secondary
                // view.
                this.secondaryView.SetSwappableContent(this.browser, this.videoPlayerBox);
            }

            UpdateViewMode();

            // In a real-partners ride the primary window hides the warm-up option on both start
            // screens.
            if (realPartnersRide && primaryWindow)
            {
                this.StartTrainingView.DataContext = new StartTrainingViewModel { ShowWarmup = false };
                this.StartRaceView.DataContext = new StartRaceViewModel { ShowWarmup = false };
            }
            else
            {
                this.StartTrainingView.DataContext = new StartTrainingViewModel();
                this.StartRaceView.DataContext = new StartRaceViewModel();
            }

            this.PartnersPanel.DataContext = new PartnersPanelViewModel(this.member, this._training);

            // Outside race mode the split panel gets a view model built from nulls rather than the
            // training and member.
            if (_training.RaceMode)
            {
                this.Split.DataContext = new SplitViewModel(this._training, this.member);
            }
            else
            {
                this.Split.DataContext = new SplitViewModel(null, null);
            }

            // Altitude charts are built before the SizeChanged handler is attached below, so the
            // first resize finds _altitudeChartDetail or the chart bar already filled.
            SetAltitudeCharts(member, this._training, realPartnersNoScreen);

            ((SponsorshipViewModel)VTBind.GetBindModel(SponsorshipView)).SetData(dravivioTrainingType.ProfileTraining, this._training.Route.Id);

            this.SizeChanged += ProfileTrainingView_SizeChanged;
            this.model.PropertyChanged += Model_PropertyChanged;
        }

        protected TrainingViewMode CurrentViewMode => this.model.ViewMode;

        private void ProfileTrainingView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.ResizeAltitudeChartDetail();

            this.ResizeMultipleAltCharts();

            this.ShowSecondaryViewByWindowHeight();

            this.ShowMiniGraphByWindowHeight();
        }

        private void ResizeAltitudeChartDetail()
        {
            if (this._altitudeChartDetail == null)
            {
                return;
            }

            // Height threshold: 1000 when the trainer supports gearing, else 900. Above it the
            // detail chart goes in the side bar, otherwise in the centre wrapper; for example, a
            // 950-high window without gearing puts it in the side bar.
            var windowSizeForAltitudeChart = this.trainerSupportGear ? 1000 : 900;

            if (this.ActualHeight > windowSizeForAltitudeChart)
            {
                // No change is made when the chart already sits in the target wrapper, so repeated
                // size events do not re-parent it.
                if (ReferenceEquals(this.SideBarAltChartWrapper.Content, this._altitudeChartDetail))
                {
                    return;
                }

                // The other wrapper is cleared first because a WPF element can have only one
                // parent at a time.
                this.CenterAltChartWrapper.Content = null;
                this.SideBarAltChartWrapper.Content = this._altitudeChartDetail;
            }
            else
            {
                if (ReferenceEquals(this.CenterAltChartWrapper.Content, this._altitudeChartDetail))
                {
                    return;
                }

                this.SideBarAltChartWrapper.Content = null;
                this.CenterAltChartWrapper.Content = this._altitudeChartDetail;
            }
        }

        private void ResizeMultipleAltCharts()
        {
            var count = this.MultipleAltChartsBar.Children.Count;

            // Compact when there are at least two charts and the width is below count × 210 + 920.
            // With 3 charts the limit is 1550, so a 1400-wide window gives compact; a single chart
            // is never compact.
            bool compact = count > 1 && this.ActualWidth < count * (200 + 10) + 600 + 320;

            if (this._multipleAltChartsCompact == compact)
            {
                return;
            }

            // Sizes are applied only when the compact flag flips, and the flag is stored
            // afterwards.
            this.ResizeMultipleAltCharts(compact);
            this._multipleAltChartsCompact = compact;
        }

        private void ResizeMultipleAltCharts(bool compact)
        {
            foreach (var item in this.MultipleAltChartsBar.Children)
            {
                var element = item as FrameworkElement;

                // Compact charts are 200×80 and normal ones 300×100; the 200 matches the per-chart
                // width used in the threshold above.
                element.Width = compact ? 200 : 300;
                element.Height = compact ? 80 : 100;
            }
        }

        private void SetAltitudeCharts(
            dravivioTrainingProfileLocalUser member,
            dravivioTrainingProfile training,
            List<dravivioTrainingProfileLocalUser> realPartners)
        {
            this.AltitudeChart.DataContext = new AltitudeChartViewModel(training, member);

            // In single-chart mode the detail chart is only created and stored;
            // ResizeAltitudeChartDetail places it later. In multi-chart mode _altitudeChartDetail
            // stays null, so that method does nothing.
            if (!this.multipleAltCharts)
            {
                this._altitudeChartDetail = this.CreateAltitudeChartDetail(member, showUserName: false);

                return;
            }
            
            // The local member's chart comes first, then one chart per partner with a 10-pixel
            // left gap, and each partner also gets a disconnect warning.
            this.MultipleAltChartsBar.Children.Clear();
            this.MultipleAltChartsBar.Children.Add(this.CreateAltitudeChartDetail(member, showUserName: true));

            foreach (var realPartner in realPartners)
            {
                var altitudeChartDetail = this.CreateAltitudeChartDetail(realPartner, showUserName: true);
                this.DisconnectWarningContainer.Children.Add(this.CreateDisconnectWariningDetail(realPartner));
                altitudeChartDetail.Margin = new Thickness(10, 0, 0, 0);

                this.MultipleAltChartsBar.Children.Add(altitudeChartDetail);
            }

            // Applies the current compact state to the new charts, since
            // ResizeMultipleAltCharts(void) acts only when the state changes.
            this.ResizeMultipleAltCharts(this._multipleAltChartsCompact);
        }

        private void SetVideoPlayerEnabled()
        {
            if (this.videoPlayerController != null)
            {
                // Video stays enabled if the setting shows video or Video is the current mode; it
                // is disabled only when both are false.
                this.videoPlayerController.VideoEnabled = this.settingsShowVideo || this.CurrentViewMode == TrainingViewMode.Video;
            }
        }

        private void ShowSecondaryViewByWindowHeight()
        {
            // Returns early if there is nothing to swap, if the setting is off, or if the mini
            // graph is shown while the graph panel setting is on (&& binds tighter than ||).
            if (!this.secondaryView.HasSwappableContent || !RideSettings.Default.ShowSecondaryView || 
                this.model.ShowGraphMini && RideSettings.Default.GraphPanel)
            {
                return;
            }

            // If the secondary view is already shown, no extra height is added. If it is hidden,
            // its height plus top and bottom margins is added as the space it would need.
            var secondaryViewHeight = this.model.ShowSecondaryView ? 0: this.secondaryView.Height + this.secondaryView.Margin.Top + this.secondaryView.Margin.Bottom;
            // Shown only when more than 180 pixels remain. Example: window 900, right panel 500,
            // hidden view 200 + 10 + 10 gives 900 − 720 = 180, which is not above 180, so it stays
            // hidden.
            var showSecondaryView = this.ActualHeight - (this.RightPanel.ActualHeight + secondaryViewHeight) > 180;
            this.model.ShowSecondaryView = showSecondaryView;
            this.RightPanel.UpdateLayout();
        }

        private void ShowMiniGraphByWindowHeight()
        {
            if (!RideSettings.Default.GraphPanel || this.secondaryView.IsVisible)
            {
                return;
            }

            // Same test as the secondary view, using a fixed 220 for a hidden mini graph; it runs
            // only while the graph panel setting is on and the secondary view is not visible.
            var graphMiniHeight = this.model.ShowGraphMini ? 0 : 220;
            var showGraphMini = this.ActualHeight - (this.RightPanel.ActualHeight + graphMiniHeight) > 180;
            this.model.ShowGraphMini = showGraphMini;
            this.RightPanel.UpdateLayout();
        }

        private void SetPrimaryView(TrainingViewMode viewMode)
        {
            FrameworkElement content;

            switch (viewMode)
            {
                case TrainingViewMode.Video:
                    // In Video mode the browser fills the primary area when this is neither the
                    // primary window nor a window with video.
                    content = (this.model.PrimaryWindow || hasVideo) ? videoPlayerBox : (FrameworkElement)this.browser;
                    break;
                case TrainingViewMode.Map:
                    content = this.browser;
                    break;
                default:
                    content = null;
                    break;
            }

            if (ReferenceEquals(this.primaryView.Content, content))
            {
                return;
            }

            // Detaches the element from any previous host, such as the secondary view, before
            // setting it as primary content.
            UIHelper.RemoveFromParent(content);
            this.primaryView.Content = content;
        }

        protected override async System.Threading.Tasks.Task<int> map_OnEvaluateZoomScript(string scriptName)
        {
            // A null response yields 0. A result that is not a boxed int makes the cast throw,
            // which is logged, and 0 is returned.
            var response = await browser.VtEvaluateScriptMethodAsync(scriptName);
            if (response == null)
            {
                return 0;
            }

            try
            {
                return (int)response.Result;
            }
            catch (Exception)
            {
                dravivioLogger.GetLogger(this).Error(string.Format("map_OnEvaluateZoomScript wrong return value: {0}", response.Result));
            }

            return 0;
        }

        protected override void map_SourceChanged(string url)
        {
            this.browser.Address = url;
        }

        protected override void map_OnInvokeScript(string scriptName, object[] arguments = null)
        {
            // The script call is marshalled to the UI thread, and the lock on the browser keeps
            // concurrent invocations from interleaving; the async call is not awaited, so Invoke
            // returns once it has started.
            Dispatcher.Invoke(() =>
            {
                lock (this.browser)
                {
                    this.browser.VtExecuteJSMethodAsync(scriptName, arguments);
                }
            });
        }

        public void Handle(TrainingMessage message)
        {
            switch (message.MessageType)
            {
                case MessageType.WindowClosing:
                    // Publishes cool-down finished only when the window was not closed from the
                    // dialog.
                    if (!this.model.ClosedFromDialog)
                    {
                        this.messenger.PublishOnUIThread(new CoolDownFinishedMessage());
                    }

                    // Teardown unsubscribes from the messenger, closes the player, clears the
                    // chart context and detaches both map handlers, so nothing calls into the
                    // closed view.
                    this.messenger.Unsubscribe(this);
                    this.videoPlayer.Close();
                    this.AltitudeChart.DataContext = null;
                    map.OnInvokeScript -= map_OnInvokeScript;
                    map.SourceChanged -= map_SourceChanged;
                    break;
                case MessageType.ResumeTraining:
                    // When training resumes, the map zoom goes back to the last zoom the user
                    // chose.
                    map.SetLastUserZoom();
                    break;
                default:
                    break;
            }
        }

        protected void UpdateViewMode()
        {
            // Sets the primary content first, then video enablement. Without swappable content the
            // secondary view is forced hidden; otherwise it gets the mode and its visibility is
            // checked against the window height.
            this.SetPrimaryView(this.CurrentViewMode);
            this.SetVideoPlayerEnabled();

            if (!this.secondaryView.HasSwappableContent)
            {
                this.model.ShowSecondaryView = false;
                return;
            }

            this.secondaryView.SetViewMode(this.CurrentViewMode);
            this.ShowSecondaryViewByWindowHeight();
        }

        public void Handle(ShowRouteVideoChangeMessage message)
        {
            this.settingsShowVideo = message.ShowVideo;
            this.UpdateViewMode();
        }

        private Control CreateAltitudeChartDetail(dravivioTrainingProfileLocalUser trainingMember, bool showUserName)
        {
            // The last argument is true for every member other than this view's own member, so
            // partner charts can be told apart.
            return new AltitudeChartDetailView()
            {
                ChartOpacity = UIHelper.GetResource<double>("VTDefaultTransparentOpacity"),
                DataContext = new AltitudeChartDetailViewModel(_training.Route, trainingMember, showUserName, !ReferenceEquals(trainingMember, this.member))
            };
        }

        private Control CreateDisconnectWariningDetail(dravivioTrainingProfileLocalUser trainingMember)
        {
            var view = new ResistanceControlDisconnectControlView();
            var model = view.DataContext as ResistanceControlDisconnectControlViewModel;
            model.SetMember(trainingMember);
            return view;
        }

        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // A ViewMode change re-runs the full view update, while a GraphMini change only
                // re-checks whether the secondary view fits.
                case nameof(model.ViewMode):
                    this.UpdateViewMode();
                    break;
                case nameof(model.GraphMini):
                    this.ShowSecondaryViewByWindowHeight();
                    break;
            }
        }
    }
}
