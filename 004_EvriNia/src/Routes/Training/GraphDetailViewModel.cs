/*
 * View model for the detailed profile graph, adding four show flags for power, speed, cadence and
 * heart rate on top of the shared profile graph base. Each flag starts true, and its setter raises
 * a change notification only when the value actually changes. Close asks for the detail view to be
 * dismissed by publishing a close-detail training message on the UI thread, with the owning
 * training view model as its sender.
 */
using Caliburn.Micro;
using alroVel.Activity;
using EvriNia.Routes.Messages;

namespace EvriNia.Routes.Training
{
    public class GraphDetailViewModel : ProfileGraphViewModelBase
    {
        private bool _showPower = true;
        public bool ShowPower
        {
            get{ return _showPower; }
            set
            {
                // Comparing first stops a binding that writes back the same value from raising a
                // redundant notification.
                if(_showPower != value)
                {
                    _showPower = value;
                    NotifyOfPropertyChange("ShowPower");
                }
            }
        }

        private bool _showSpeed = true;
        public bool ShowSpeed
        {
            get { return _showSpeed; }
            set
            {
                if(_showSpeed != value)
                {
                    _showSpeed = value;
                    NotifyOfPropertyChange("ShowSpeed");
                }
            }
        }

        private bool _showCadence = true;
        public bool ShowCadence
        {
            get { return _showCadence; }
            set
            {
                if(_showCadence != value)
                {
                    _showCadence = value;
                    NotifyOfPropertyChange("ShowCadence");
                }
            }
        }

        private bool _showHeart = true;
        public bool ShowHeart
        {
            get { return _showHeart; }
            set
            {
                if(_showHeart != value)
                {
                    _showHeart = value;
                    NotifyOfPropertyChange("ShowHeart");
                }
            }
        }

        /// <summary>
        /// Set once in the constructor; used only as the sender of the close message.
        /// </summary>
        private readonly ProfileTrainingViewModel owner;

        public GraphDetailViewModel(dravivioActivity activity, ProfileTrainingViewModel owner)
            : base(activity)
        {
            this.owner = owner;
        }

        public void Close()
        {
            var message = TrainingMessage.CloseTrainingDetail;
            // Tagging the message with the owner identifies which training view model the close
            // request belongs to.
            message.Sender = owner;
            _messenger.PublishOnUIThread(message);
        }
    }
}
