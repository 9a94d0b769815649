/*
 * Drives the warm-up and cool-down dialog with one view model. Subscribe copies the mode from the
 * view, and each handler ignores messages meant for the other phase, except resistance updates,
 * which always apply. Time and power updates mark the phase in progress. Start ends a warm-up and
 * Finish ends a cool-down, each by publishing a completion message. With power control on, a
 * remote dial changes target power in steps of 5, and any other remote action ends the current
 * phase.
 */
using Caliburn.Micro;
using alroVel.Device;
using System;
using System.Linq;
using EvriNia.Routes.Messages;
using EvriNia.Training;

namespace EvriNia.Routes.Training
{
    public class WarmUpViewModel : BaseDialogViewModel,
        IRemoteControlActionHandler,
        IHandle<UpdateWarmUpTimeMessage>,
        IHandle<StartWarmUpMessage>,
        IHandle<UpdateCoolDownTimeMessage>,
        IHandle<UpdateResistanceMessage>,
        IHandle<StartCoolDownMessage>
    {
        private bool _raceMode;
        private bool _inProgress;
        private bool _finished;
        private int _targetPower;
        private TimeSpan _elapsedTime;
        private WarmUpViewMode _viewMode;
        private bool _powerControl;
        private int _realPower;
        private int _heartRate;

        public int RealPower
        {
            get { return _realPower; }
            set
            {
                _realPower = value;
                NotifyOfPropertyChange(() => RealPower);
            }
        }

        public int HeartRate
        {
            get { return _heartRate; }
            set
            {
                _heartRate = value;
                NotifyOfPropertyChange(() => HeartRate);
            }
        }

        public bool PowerControl
        {
            get { return _powerControl; }
            set
            {
                _powerControl = value;
                NotifyOfPropertyChange(() => PowerControl);
            }
        }

        public bool InProgress
        {
            get { return _inProgress; }
            set
            {
                _inProgress = value;
                NotifyOfPropertyChange(() => InProgress);
            }
        }

        public bool Finished
        {
            get { return _finished; }
            set
            {
                _finished = value;
                NotifyOfPropertyChange(() => Finished);
            }
        }

        public int TargetPower
        {
            get { return _targetPower; }
            set
            {
                _targetPower = value;
                NotifyOfPropertyChange(() => TargetPower);
            }
        }

        /// <summary>
        /// Setting the seconds or the TimeSpan updates the same backing field, so both properties
        /// raise change notification.
        /// </summary>
        public double ElapsedSeconds
        {
            get { return _elapsedTime.TotalSeconds; }
            set
            {
                _elapsedTime = TimeSpan.FromSeconds(value);
                NotifyOfPropertyChange(() => ElapsedTime);
                NotifyOfPropertyChange(() => ElapsedSeconds);
            }
        }

        public TimeSpan ElapsedTime
        {
            get { return _elapsedTime; }
            set
            {
                _elapsedTime = value;
                NotifyOfPropertyChange(() => ElapsedTime);
                NotifyOfPropertyChange(() => ElapsedSeconds);
            }
        }

        public bool WarmUp { get { return _viewMode == WarmUpViewMode.WarmUp; } }

        public bool CoolDown { get { return _viewMode == WarmUpViewMode.CoolDown; } }

        /// <summary>
        /// Defaults before any start message arrives: 100 target power with power control on.
        /// </summary>
        public WarmUpViewModel()
        {
            this.TargetPower = 100;
            this.PowerControl = true;
        }

        /// <summary>
        /// TargetPower is not changed here; the published UpdateResistanceMessage comes back
        /// through Handle(UpdateResistanceMessage) while this model is subscribed. It works only
        /// while in progress.
        /// </summary>
        public void IncreaseTargetPower()
        {
            if (InProgress)
            {
                this.messenger.PublishOnUIThread(new UpdateResistanceMessage(TargetPower + 5));
            }
        }

        public void DecreaseTargetPower()
        {
            if (InProgress)
            {
                // Decreases are clamped at zero, so 3 becomes max(0, −2) = 0.
                this.messenger.PublishOnUIThread(new UpdateResistanceMessage(Math.Max(0, TargetPower - 5)));
            }
        }

        /// <summary>
        /// Ends the warm-up and passes on the race mode taken from the StartWarmUpMessage.
        /// </summary>
        public void Start()
        {
            this.InProgress = false;
            this.Finished = true;
            this.messenger.PublishOnUIThread(new WarmUpFinishedMessage(_raceMode));
        }

        public void Finish()
        {
            this.InProgress = false;
            this.Finished = true;
            this.messenger.PublishOnUIThread(new CoolDownFinishedMessage());
        }

        /// <summary>
        /// The mode is read once at subscription; until then _viewMode keeps its enum default.
        /// WarmUp and CoolDown are notified because they derive from it.
        /// </summary>
        public void Subscribe(WarmUpView view)
        {
            this.messenger.Subscribe(this);
            this._viewMode = view.ViewMode;
            this.NotifyOfPropertyChange(() => this.WarmUp);
            this.NotifyOfPropertyChange(() => this.CoolDown);
        }

        public void Unsubscribe()
        {
            this.messenger.Unsubscribe(this);
        }

        public void Handle(UpdateWarmUpTimeMessage message)
        {
            // Warm-up timing is ignored in cool-down mode; the cool-down handlers below skip
            // warm-up mode in the same way.
            if (this._viewMode == WarmUpViewMode.CoolDown)
            {
                return;
            }

            // Each time update also marks the phase in progress, which allows power changes.
            this.ElapsedTime = TimeSpan.FromSeconds(message.ElapsedTime);
            this.RealPower = (int)message.RealPower;
            this.HeartRate = (int)message.HeartRate;
            this.InProgress = true;
        }

        public void Handle(StartWarmUpMessage message)
        {
            if (this._viewMode == WarmUpViewMode.CoolDown)
            {
                return;
            }

            // The race mode is kept for Start, and the initial resistance and power control come
            // from the message.
            this._raceMode = message.RaceMode;
            this.TargetPower = message.Resistance;
            this.PowerControl = message.PowerControl;
            this.InProgress = true;
        }

        public void Handle(UpdateCoolDownTimeMessage message)
        {
            if (this._viewMode == WarmUpViewMode.WarmUp)
            {
                return;
            }

            this.ElapsedTime = TimeSpan.FromSeconds(message.ElapsedTime);
            this.RealPower = (int)message.RealPower;
            this.HeartRate = (int)message.HeartRate;
            this.InProgress = true;
        }

        public void Handle(StartCoolDownMessage message)
        {
            if (this._viewMode == WarmUpViewMode.WarmUp)
            {
                return;
            }

            this._raceMode = message.RaceMode;
            this.PowerControl = message.PowerControl;
            this.TargetPower = message.Resistance;
            this.InProgress = true;
        }

        /// <summary>
        /// No mode check here, so resistance changes from either phase, including this model's own
        /// increase and decrease, set TargetPower.
        /// </summary>
        public void Handle(UpdateResistanceMessage message)
        {
            this.TargetPower = message.Resistance;
        }

        public void OnRemoteControlAction(RemoteControlActionType action)
        {
            // Dial left and right adjust power only with power control on. Without it, every
            // action falls through and ends the phase.
            if (this.PowerControl)
            {
                if (action.IsDialogLeft())
                {
                    this.DecreaseTargetPower();
                    return;
                }

                if (action.IsDialogRight())
                {
                    this.IncreaseTargetPower();
                    return;
                }
            }

            // Any other action confirms: Start in warm-up, Finish in cool-down.
            if (this.WarmUp)
            {
                this.Start();
                return;
            }
            
            if (this.CoolDown)
            {
                this.Finish();
            }
        }
    }
}
