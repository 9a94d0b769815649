/*
 * Pause panel that offers resuming or stopping a training. Both its buttons and remote-control
 * actions raise bubbling ResumeTraining or StopTraining routed events. The remote handler is
 * registered through a helper on visibility changes only. AutoResume is a bindable dependency
 * property.
 */
using System.Windows;
using System.Windows.Controls;
using alroVel.Device;

namespace EvriNia.Training
{
    /// <summary>
    /// Interaction logic for TrainingPausedPanel.xaml
    /// </summary>
    public partial class TrainingPausedPanel : UserControl, IRemoteControlActionHandler
    {
        /// <summary>
        /// Registered without metadata, so it is false until set.
        /// </summary>
        public static readonly DependencyProperty AutoResumeProperty = DependencyProperty.Register("AutoResume", typeof(bool), typeof(TrainingPausedPanel));
        public static readonly RoutedEvent ResumeTrainingEvent = EventManager.RegisterRoutedEvent("ResumeTraining", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TrainingPausedPanel));
        public static readonly RoutedEvent StopTrainingEvent = EventManager.RegisterRoutedEvent("StopTraining", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TrainingPausedPanel));
        
        private readonly RegisterRemoteControlActionHandlerHelper _remoteActionHandlerHelper;

        public event RoutedEventHandler ResumeTraining
        {
            add { AddHandler(ResumeTrainingEvent, value); }
            remove { RemoveHandler(ResumeTrainingEvent, value); }
        }

        public event RoutedEventHandler StopTraining
        {
            add { AddHandler(StopTrainingEvent, value); }
            remove { RemoveHandler(StopTrainingEvent, value); }
        }

        public bool AutoResume
        {
            get { return (bool)GetValue(AutoResumeProperty); }
            set { SetValue(AutoResumeProperty, value); }
        }

        public TrainingPausedPanel()
        {
            InitializeComponent();
            
            _remoteActionHandlerHelper = new RegisterRemoteControlActionHandlerHelper(this);
            _remoteActionHandlerHelper.RegisterByIsVisibleChanged();
        }

        /// <summary>
        /// Left or default resumes and right stops; any other action does nothing. Unlike the start
        /// panel there is no mode check, so both choices stay reachable.
        /// </summary>
        public void OnRemoteControlAction(RemoteControlActionType action)
        {

            if (action.IsDialogLeft() || action.IsDialogDefault())
                OnResumeTraining();
            else if (action.IsDialogRight())
                OnStopTraining();
        }

        private void ResumeTraining_Click(object sender, RoutedEventArgs e)
        {
            OnResumeTraining();
        }

        private void StopTraining_Click(object sender, RoutedEventArgs e)
        {
            OnStopTraining();
        }

        /// <summary>
        /// Both raise methods are virtual and create a fresh RoutedEventArgs on each call. A
        /// handler further up the tree can mark it Handled to stop it bubbling further.
        /// </summary>
        protected virtual void OnResumeTraining()
        {
            var eventArgs = new RoutedEventArgs(ResumeTrainingEvent);
            RaiseEvent(eventArgs);
        }

        protected virtual void OnStopTraining()
        {
            var eventArgs = new RoutedEventArgs(StopTrainingEvent);
            RaiseEvent(eventArgs);
        }
        
    }
}
