/*
 * Start dialog for race mode. The user either starts warm-up, which publishes
 * StartTrainingMessage(true) and collapses the panel, or starts the race countdown. The countdown
 * shows "10" down to "GO!" at one-second ticks, then publishes StartTrainingMessage(false) and
 * collapses the panel. After a warm-up, a race-mode WarmUpFinishedMessage reopens the panel and
 * runs the countdown. StartRace unsubscribes from the messenger, so later warm-up messages are no
 * longer handled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using EvriNia.Training;
using EvriNia.Routes.Messages;
using alroVel.Device;

namespace EvriNia.Routes.Training
{
    /// <summary>
    /// Interaction logic for StartRaceView.xaml
    /// </summary>
    public partial class StartRaceView : UserControl
    {
        private readonly RegisterRemoteControlActionHandlerHelper _remoteActionHandlerHelper;

        public StartRaceView()
        {
            InitializeComponent();

            _remoteActionHandlerHelper = new RegisterRemoteControlActionHandlerHelper(this);
            _remoteActionHandlerHelper.RegisterByIsVisibleChanged();
            _remoteActionHandlerHelper.RegisterByLoaded();
        }
    }

    public class StartRaceViewModel : BaseDialogViewModel, IRemoteControlActionHandler, IHandle<WarmUpFinishedMessage>
    {
        /// <summary>
        /// This is an index into timerValues; 0 is "10", the value shown when StartRace begins.
        /// </summary>
        int counter = 0;
        readonly System.Windows.Threading.DispatcherTimer timer;
        private bool _showTimer;
        private bool _showWarmup;
        private string _currentTimerValue;

        public bool ShowTimer {
            get { return _showTimer; }
            set { 
                _showTimer = value;
                NotifyOfPropertyChange("ShowTimer");
            }
        }

        public string CurrentTimerValue
        {
            get { return _currentTimerValue; }
            set
            {
                _currentTimerValue = value;
                NotifyOfPropertyChange("CurrentTimerValue");
            }
        }


        public bool ShowWarmup
        {
            get { return _showWarmup; }
            set
            {
                _showWarmup = value;
                NotifyOfPropertyChange ("ShowWarmup");
            }
        }

        /// <summary>
        /// There are eleven labels, and one is shown per second.
        /// </summary>
        readonly string[] timerValues = new string[] { "10", "9", "8", "7", "6", "5", "4", "3", "2", "1", "GO!" };

        public StartRaceViewModel()
            : base()
        {
            messenger.Subscribe(this);

            timer = new System.Windows.Threading.DispatcherTimer();
            timer.Interval = new System.TimeSpan(0, 0, 1);
            timer.Tick += new EventHandler(timer_Tick);

            ShowWarmup = EvriNia.Properties.RideSettings.Default.WarmUp;
        }

        /// <summary>
        /// Trace: StartRace shows index 0, "10". Ticks 1 to 10 show "9" through "GO!", and the
        /// eleventh tick finds counter 11 &gt; 10, stops the timer and publishes the start, so
        /// "GO!" stays visible for one second.
        /// </summary>
        void timer_Tick(object sender, EventArgs e)
        {
            ++counter;

            if (counter > timerValues.Length - 1)
            {
                timer.Stop();

                messenger.PublishOnUIThread(new StartTrainingMessage(false));
                CollapsePanel = true;
                return;
            }

            CurrentTimerValue = timerValues[counter];
        }

        public void StartRace()
        {
            ShowTimer = true;

            CurrentTimerValue = timerValues[counter];

            timer.Start();

            // After this, a later WarmUpFinishedMessage cannot call StartRace again.
            messenger.Unsubscribe(this);
        }

        public void StartWarmUp()
        {
            messenger.PublishOnUIThread(new StartTrainingMessage (true));

            CollapsePanel = true;
        }

        public void Handle(WarmUpFinishedMessage message)
        {
            // Only race mode is handled here; StartTrainingViewModel handles the non-race case.
            if (!message.RaceMode)
            { return; } 

            CollapsePanel = false;

            StartRace();
        }
        
        public void OnRemoteControlAction(RemoteControlActionType action)
        {
            // Ignore actions once the countdown has started.
            if (ShowTimer)
                return;

            // With warm-up disabled, any remote action starts the race.
            if (!ShowWarmup)
            {
                StartRace();
                return;
            }

            // Otherwise, the dialog-left action starts the race and any other action starts
            // warm-up.
            if (action.IsDialogLeft())
            {
                StartRace();
            }
            else
            {
                StartWarmUp();
            }
        }

        public void Unloaded()
        {
            if (timer != null)
            {
                // Stopping the timer here keeps it from publishing StartTrainingMessage after the
                // view has gone.
                timer.Stop();
            }
        }
    }

}
