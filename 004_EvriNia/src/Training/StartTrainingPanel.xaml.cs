/*
 * Start panel that lets the user begin a training or, when ShowWarmUp is true, a warm-up. It
 * raises bubbling StartTraining or StartWarmUp routed events for ancestor elements to handle.
 * Button clicks and remote-control actions both go through the same protected raise methods. The
 * remote handler is registered through a helper bound to this panel, both on visibility changes
 * and on load.
 */
using System.Windows;
using System.Windows.Controls;
using alroVel.Device;

namespace EvriNia.Training
{
    /// <summary>
    /// Interaction logic for StartTrainingPanel.xaml
    /// </summary>
    public partial class StartTrainingPanel : UserControl, IRemoteControlActionHandler
    {
        /// <summary>
        /// Registered without metadata, so ShowWarmUp defaults to false and the warm-up choice is
        /// off unless it is set.
        /// </summary>
        public static readonly DependencyProperty ShowWarmUpProperty = DependencyProperty.Register("ShowWarmUp", typeof(bool), typeof(StartTrainingPanel));
        public static readonly RoutedEvent StartTrainingEvent = EventManager.RegisterRoutedEvent("StartTraining", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(StartTrainingPanel));
        public static readonly RoutedEvent StartWarmUpEvent = EventManager.RegisterRoutedEvent("StartWarmUp", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(StartTrainingPanel));
        private readonly RegisterRemoteControlActionHandlerHelper _remoteActionHandlerHelper;

        public event RoutedEventHandler StartTraining
        {
            add { AddHandler(StartTrainingEvent, value); }
            remove { RemoveHandler(StartTrainingEvent, value); }
        }

        public event RoutedEventHandler StartWarmUp
        {
            add { AddHandler(StartWarmUpEvent, value); }
            remove { RemoveHandler(StartWarmUpEvent, value); }
        }

        public bool ShowWarmUp
        {
            get { return (bool)GetValue(ShowWarmUpProperty); }
            set { SetValue(ShowWarmUpProperty, value); }
        }

        public StartTrainingPanel()
        {
            InitializeComponent();
            
            _remoteActionHandlerHelper = new RegisterRemoteControlActionHandlerHelper(this);
            _remoteActionHandlerHelper.RegisterByIsVisibleChanged();
            _remoteActionHandlerHelper.RegisterByLoaded();
        }

        /// <summary>
        /// When no warm-up is offered, every remote action starts training. Otherwise left or
        /// default starts training, right starts the warm-up, and any other action is ignored.
        /// </summary>
        public void OnRemoteControlAction(RemoteControlActionType action)
        {
            if (!ShowWarmUp)
                OnStartTraining();
            else if (action.IsDialogLeft() || action.IsDialogDefault())
                OnStartTraining();
            else if (action.IsDialogRight())
                OnStartWarmUp();
        }

        private void StartTraining_Click(object sender, RoutedEventArgs e)
        {
            OnStartTraining();
        }

        private void StartWarmUp_Click(object sender, RoutedEventArgs e)
        {
            OnStartWarmUp();
        }
        
        /// <summary>
        /// Virtual, so a subclass can replace or extend this step before the event bubbles up from
        /// the panel.
        /// </summary>
        protected virtual void OnStartTraining()
        {
            var eventArgs = new RoutedEventArgs(StartTrainingEvent);
            RaiseEvent(eventArgs);
        }

        protected virtual void OnStartWarmUp()
        {
            var eventArgs = new RoutedEventArgs(StartWarmUpEvent);
            RaiseEvent(eventArgs);
        }
    }
}
