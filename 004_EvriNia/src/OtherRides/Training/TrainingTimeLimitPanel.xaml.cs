/*
 * Turns both a click on the stop button and any remote control action into a bubbling StopTraining
 * routed event, so ancestor elements can handle it. The helper created in the constructor
 * registers the panel as a remote action handler according to its IsVisible changes.
 */
using System.Windows;
using System.Windows.Controls;
using alroVel.Device;
using EvriNia.Training;

namespace EvriNia.OtherRides.Training
{
    /// <summary>
    /// Interaction logic for TrainingTimeLimitPanel.xaml
    /// </summary>
    public partial class TrainingTimeLimitPanel : IRemoteControlActionHandler
    {
        public static readonly RoutedEvent StopTrainingEvent =
            EventManager.RegisterRoutedEvent("StopTraining",
                RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TrainingTimeLimitPanel));

        public event RoutedEventHandler StopTraining
        {
            add { AddHandler(StopTrainingEvent, value); }
            remove { RemoveHandler(StopTrainingEvent, value); }
        }

        private readonly RegisterRemoteControlActionHandlerHelper _remoteActionHandlerHelper;

        public TrainingTimeLimitPanel()
        {
            InitializeComponent();
            _remoteActionHandlerHelper = new RegisterRemoteControlActionHandlerHelper(this);
            _remoteActionHandlerHelper.RegisterByIsVisibleChanged();
        }

        /// <summary>
        /// Every action type is treated as a stop request, and the action value is not inspected.
        /// </summary>
        public void OnRemoteControlAction(RemoteControlActionType action)
        {
            OnStopTraining();
        }

        private void OnStopTraining()
        {
            RaiseEvent(new RoutedEventArgs(StopTrainingEvent));
        }

        private void StopTraining_Click(object sender, RoutedEventArgs e)
        {
            OnStopTraining();
        }
    }
}
