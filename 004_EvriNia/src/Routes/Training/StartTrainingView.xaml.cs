/*
 * Start dialog for non-race training. The user either starts training at once or warms up first;
 * each path publishes StartTrainingMessage with the warm-up flag and collapses the panel. A
 * non-race WarmUpFinishedMessage starts training, and a StartWarmUpMessage only collapses the
 * panel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using EvriNia.Routes.Messages;
using EvriNia.Training;
using alroVel.Device;

namespace EvriNia.Routes.Training
{
    /// <summary>
    /// Interaction logic for StartTrainingView.xaml
    /// </summary>
    public partial class StartTrainingView : UserControl
    {
        public StartTrainingView()
        {
            InitializeComponent();
        }
    }

    public class StartTrainingViewModel : BaseDialogViewModel, IHandle<WarmUpFinishedMessage>, IHandle<StartWarmUpMessage>
    {
        private bool _showWarmup;

        public bool ShowWarmup
        {
            get { return _showWarmup; }
            set 
            { 
                _showWarmup = value;
                NotifyOfPropertyChange ("ShowWarmup");
            }
        }

        #region Constructor

        public StartTrainingViewModel()
            : base()
        {
            messenger.Subscribe(this);

            // Whether the warm-up choice is offered comes from the saved ride settings.
            ShowWarmup = EvriNia.Properties.RideSettings.Default.WarmUp;
        }

        #endregion Constructor

        #region Methods

        public void StartTraining()
        {
            messenger.PublishOnUIThread(new StartTrainingMessage (false));

            CollapsePanel = true;
            // Unsubscribing after the start keeps later warm-up messages from starting training a
            // second time.
            messenger.Unsubscribe(this);
        }

        public void StartWarmUp()
        {
            messenger.PublishOnUIThread(new StartTrainingMessage (true));

            CollapsePanel = true;
        }


        public void Handle(WarmUpFinishedMessage message)
        {
            // Race-mode messages are left to StartRaceViewModel, which runs the countdown instead.
            if (message.RaceMode)
            { return; } 

            StartTraining();
        }

        public void Handle (StartWarmUpMessage message)
        {
            CollapsePanel = true;
        }

        #endregion Methods
    }
}
