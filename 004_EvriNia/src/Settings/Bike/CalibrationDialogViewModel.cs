/*
 * Drives the roll-down calibration dialog by wrapping a
 * dravivioDeviceRollDownCalibrationController and turning its status into integer Step codes that
 * the view binds to. After construction, WithTrainer or WithTrainingUser creates the controller
 * and throws ArgumentException if the controller rejects the device. Load then subscribes to
 * controller events and may start a run, and Unload unsubscribes and disposes the controller.
 * StartAgain sets the trainer to a fixed power and starts calibration after a three-second
 * thread-pool timer, pushing UI refreshes back through the dispatcher. With a training user
 * attached, a successful run becomes a hot-calibration step that closes the dialog.
 */
using Caliburn.Micro;


using System;
using System.Windows;
using System.Windows.Controls;

using alroVel;
using alroVel.Device;
using alroVel.Device.Controller;
using alroVel.Training.Member;
using alroVel.User;
using alroVel.Device.Trainer;
using System.Timers;

namespace EvriNia.Settings.Bike
{    
    public class CalibrationDialogViewModel : ViewAware
    {
        /// <summary>
        /// Half-width of the accepted power band in watts: a resume power of 200 gives 180 to 220
        /// W.
        /// </summary>
        private const int POWER_TRESHOLD = 20;
        /// <summary>
        /// Set only by WithTrainingUser. When it is non-null, Success maps to
        /// STEP_HOT_CALIBRATION_SUCCESS and power events are tracked.
        /// </summary>
        private dravivioTrainingLocalUser user;
        /// <summary>
        /// Created on hot-calibration success. Its Elapsed event runs on a thread-pool thread, so
        /// the handler marshals the close onto the dispatcher.
        /// </summary>
        private Timer closeDialogTimer;
        private float userTrainingPower;
        public string UserTargetPowerString => $"{userTrainingPower - POWER_TRESHOLD} - {userTrainingPower + POWER_TRESHOLD} W";

        private float _userCurrentPower;
        public float UserCurrentPower
        {
            get { return _userCurrentPower; }
            set { _userCurrentPower = value; NotifyOfPropertyChange(nameof(UserCurrentPower)); }
        }

        /// <summary>
        /// Builds a throwaway controller only to read ValidDevice, and the using block disposes it.
        /// A null trainer returns false without creating one.
        /// </summary>
        public static bool IsValidDevice(dravivioDeviceTrainer trainer)
        {
            if (trainer == null)
            {
                return false;
            }
            using (var proto = CreateController(trainer))
            {
                return proto.ValidDevice;
            }
        }

        private static dravivioDeviceRollDownCalibrationController CreateController(dravivioDeviceTrainer trainer)
        {
            return new dravivioDeviceRollDownCalibrationController(trainer.ResistanceControllerDevice);
        }

        #region Attributes
        public dravivioUser.dravivioUserUnitSystem UnitSystem { get; private set; }
        /// <summary>
        /// Delay between StartAgain and the controller's BeginStartCalibration, converted to
        /// milliseconds for the timer.
        /// </summary>
        private const int CALIBRATION_DEVICE_PREPARE_TIME_IN_SEC = 3;
        /// <summary>
        /// Step codes bound by the view. StatusToStep yields STEP_NOTSUPPORTED through
        /// STEP_HOT_CALIBRATION_SUCCESS, while STEP_DEVICE_PREPARE is set only by StartAgain during
        /// the start delay.
        /// </summary>
        private const int STEP_DEVICE_PREPARE = -2;
        private const int STEP_NOTSUPPORTED = -1;
        private const int STEP_CHECK = 0;
        private const int STEP_START = 1;
        private const int STEP_PROGRESS = 2;
        private const int STEP_STOP = 3;
        private const int STEP_SUCESS = 4;
        private const int STEP_FAILED = 5;
        private const int STEP_HOT_CALIBRATION_SUCCESS = 6;

        private int _step = STEP_START;
        public int Step
        {
            get
            {
                return _step;
            }
            set
            {
                // Equal values return early, so repeated status events with an unchanged status
                // raise no Step notification.
                if (_step == value)
                {
                    return;
                }
                _step = value;
                NotifyOfPropertyChange(nameof(Step));
            }
        }
        private double _requiredTimeToFinish;
        private double _timeToFinish;

        public double RequiredTimeToFinish
        {
            get { return _requiredTimeToFinish; }
            set { _requiredTimeToFinish = value; NotifyOfPropertyChange(nameof(RequiredTimeToFinish)); }
        }
        public double TimeToFinish
        {
            get { return _timeToFinish; }
            // Time is derived from this value, so its notification is raised here too.
            set { _timeToFinish = value; NotifyOfPropertyChange(nameof(TimeToFinish));NotifyOfPropertyChange(()=>Time); }
        }

        /// <summary>
        /// Example: RequiredTimeToFinish 10 and TimeToFinish 4 give 6.
        /// </summary>
        public double Time
        {
            get { return (RequiredTimeToFinish - TimeToFinish); }
        }

        float _requiredSpeedMin;
        float _requiredSpeedMax;
        float _calibrationSpeed;

        /// <summary>
        /// Backing fields hold the value divided by 3.6, and getters multiply it back. Load passes
        /// the controller value times 3.6, so the field ends up equal to the controller's raw
        /// value.
        /// </summary>
        public float RequiredSpeedMin
        {
            get { return (_requiredSpeedMin * 3.6F); }
            set { _requiredSpeedMin = (value / 3.6F); NotifyOfPropertyChange(nameof(RequiredSpeedMin)); }
        }
        public float RequiredSpeedMax
        {
            get { return (_requiredSpeedMax * 3.6F); }
            set { _requiredSpeedMax = (value / 3.6F); NotifyOfPropertyChange(nameof(RequiredSpeedMax)); }
        }
        public float CalibrationSpeed
        {
            get { return (_calibrationSpeed * 3.6F); }
            set { _calibrationSpeed = (value / 3.6F); NotifyOfPropertyChange(nameof(CalibrationSpeed)); }
        }

        public CalibrationDialogViewModel(dravivioApplicationBackend appBackend)
        {
            this.UnitSystem = appBackend.LoggedUser.UnitSystem;
        }
        #endregion

        /// <summary>
        /// The created controller belongs to this instance. On an invalid device it is disposed,
        /// and the ValueChanged handler that WithTrainingUser attached first is removed before
        /// throwing.
        /// </summary>
        public CalibrationDialogViewModel WithTrainer(dravivioDeviceTrainer trainer)
        {
            _controller = CreateController(trainer);
            this._trainer = trainer;
            if (!_controller.ValidDevice)
            {
                _controller.Dispose();
                if(user != null)
                {
                    user.ValueChanged -= User_ValueChanged;
                }
                throw new ArgumentException("Device cannot be used for validation " + trainer.ResistanceControllerDevice);
            }
            return this;
        }

        /// <summary>
        /// Subscribes and reads the resume power before delegating to WithTrainer. The trainer
        /// comes from the user's DeviceManager, so that chain must be non-null.
        /// </summary>
        public CalibrationDialogViewModel WithTrainingUser(dravivioTrainingLocalUser user)
        {
            this.user = user;
            user.ValueChanged += User_ValueChanged;            
            userTrainingPower = user.GetHotCalibrationResumePower();
            NotifyOfPropertyChange(() => UserTargetPowerString);
            return WithTrainer(user.User.DeviceManager.Trainer);
        }

        /// <summary>
        /// Acts only on Power values during the hot-success step, and each such event sends Power
        /// mode and the resume power to the trainer again. The band check is inclusive: with a
        /// target of 200, a value of 220 closes the dialog with true, but 221 does not.
        /// </summary>
        private void User_ValueChanged(dravivioITrainingMember member, dravivioAttributeValue val)
        {
            if (Step != STEP_HOT_CALIBRATION_SUCCESS || val.Attribute != dravivioAttribute.Power)
            {
                return;
            }
            user.User.DeviceManager.Trainer.SetSelectedResistanceMode(dravivioDeviceTrainerControlMode.Power);
            user.User.DeviceManager.Trainer.SetPower((int)userTrainingPower);
            if (val.IsValid)
            {
                UserCurrentPower = (float)val.Value;
                if (val.Value >= userTrainingPower - POWER_TRESHOLD && val.Value <= userTrainingPower + POWER_TRESHOLD)
                {
                    (GetView() as CalibrationDialogView)?.CloseWithResult(true);
                }
            }
        }

        /// <summary>
        /// Needs a controller from WithTrainer. A run restarts when the status maps to STEP_START
        /// (Idle or WaitingStartOfCalibration) or to a finished step. It is left alone while
        /// checking, sprinting, rolling or not supported.
        /// </summary>
        public void Load()
        {
            RequiredTimeToFinish = _controller.RequiredTimeToFinish;
            RequiredSpeedMin = ((float)_controller.RequiredSpeedMin * 3.6F);
            RequiredSpeedMax = ((float)_controller.RequiredSpeedMax * 3.6F);

            _controller.onCalibrationChanged += OnCalibrationChanged;
            _controller.onCalibrationDeviceSpeedChanged += OnCalibrationDeviceSpeedChanged;

            Step = StatusToStep(_controller.Status);
            if (Step == STEP_START || Step == STEP_SUCESS || Step == STEP_FAILED || Step == STEP_HOT_CALIBRATION_SUCCESS)
            {
                StartAgain();
            }
        }

        /// <summary>
        /// Disposes a pending start timer so calibration cannot begin after the dialog closes. It
        /// then detaches the user and close-timer handlers, unsubscribes from the controller and
        /// disposes it.
        /// </summary>
        public void Unload()
        {
            if (calibrationPlannedStart != null)
            {
                calibrationPlannedStart.Dispose();
                calibrationPlannedStart = null;
            }
            if(user != null)
            {
                user.ValueChanged -= User_ValueChanged;
                if(closeDialogTimer != null)
                {
                    closeDialogTimer.Stop();
                    closeDialogTimer.Elapsed -= CloseDialogTimer_Elapsed;
                }
            }
            _controller.onCalibrationChanged -= OnCalibrationChanged;
            _controller.onCalibrationDeviceSpeedChanged -= OnCalibrationDeviceSpeedChanged;

            _controller.Dispose();
        }

        private dravivioDeviceRollDownCalibrationController _controller;
        private dravivioDeviceTrainer _trainer;

        /// <summary>
        /// Formatted to one decimal, so 12.34 becomes "12.3 s". Returns null while no controller
        /// exists.
        /// </summary>
        public string RollDownTime
        {
            get
            {
                if (_controller == null)
                {
                    return null;
                }
                return string.Format("{0:0.0} s", _controller.RollDownTime);
            }
        }

        /// <summary>
        /// True only when the controller reports Success and also judges the roll-down valid.
        /// </summary>
        public bool IsRollDownTimeValid
        {
            get
            {
                if (_controller == null)
                {
                    return false;
                }
                return ((_controller.Status == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Success) && (_controller.IsRollDownValid));
            }
        }

        /// <summary>
        /// Shown while time remains and the controller has not yet reported HitSpeed.
        /// </summary>
        public bool RequiredTypeShow
        {
            get
            {
                if (_controller == null)
                {
                    return TimeToFinish > 0;
                }
                return ((!_controller.HitSpeed) && (TimeToFinish > 0));
            }
        }

        /// <summary>
        /// Puts the trainer in Power mode at PreparationPower and shows the prepare step. A
        /// one-shot timer (period -1) then fires after 3000 ms on a thread-pool thread. The refresh
        /// is posted through the view's Dispatcher, so the view must be a Window.
        /// </summary>
        public void StartAgain()
        {
            _trainer.SetSelectedResistanceMode(dravivioDeviceTrainerControlMode.Power); //Clean last warnings on ergo.
            _trainer.SetPower(PreparationPower);
            Step = STEP_DEVICE_PREPARE;
            // Clearing the field here keeps Unload from disposing a timer that has already fired.
            calibrationPlannedStart = new System.Threading.Timer((o) => {
                calibrationPlannedStart = null;
                _controller.BeginStartCalibration();
                (GetView() as Window).Dispatcher.BeginInvoke((Action)(() =>
                {
                    // Called with null to pull the current speed and status right after starting,
                    // without waiting for controller events.
                    OnCalibrationDeviceSpeedChanged(null);
                    OnCalibrationChanged(null);
                }));
                }, null, CALIBRATION_DEVICE_PREPARE_TIME_IN_SEC * 1000, -1);
        }

        /// <summary>
        /// Ignores the device argument and reads the speed from the controller.
        /// </summary>
        private void OnCalibrationDeviceSpeedChanged(dravivioDevice dev)
        {
            this.CalibrationSpeed = ((float)_controller.CalibrationSpeed * 3.6F);
        }

        private System.Threading.Timer calibrationPlannedStart;

        /// <summary>
        /// Reads every value from the controller, ignoring the argument. On hot-calibration success
        /// it marks the training's hot calibration finished and starts a 10000 ms close timer. The
        /// notifications at the end cover the computed properties, which have no setters of their
        /// own.
        /// </summary>
        private void OnCalibrationChanged(dravivioDevice dev)
        {
            this.TimeToFinish = _controller.TimeToFinish;
            Step = StatusToStep(_controller.Status);

            this.RequiredSpeedMin = ((float)_controller.RequiredSpeedMin * 3.6F);
            this.RequiredSpeedMax = ((float)_controller.RequiredSpeedMax * 3.6F);

            if(Step == STEP_HOT_CALIBRATION_SUCCESS)
            {
                user.Training.HotCalibrationFinished = true;
                closeDialogTimer = new Timer(10000);
                closeDialogTimer.Elapsed += CloseDialogTimer_Elapsed;
                closeDialogTimer.Start();
            }

            NotifyOfPropertyChange(() => ShowFailInstruction);
            NotifyOfPropertyChange(() => ShowFinishInstruction);
            NotifyOfPropertyChange(() => CalibrationFailInstruction);
            NotifyOfPropertyChange(() => RequiredTypeShow);

            NotifyOfPropertyChange(() => IsRollDownTimeValid);
            NotifyOfPropertyChange(() => RollDownTime);
        }

        /// <summary>
        /// Returns quietly when no view is attached. Invoke runs the close on the view's UI thread
        /// and waits for it.
        /// </summary>
        private void CloseDialogTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            var view = GetView() as CalibrationDialogView;
            if(view == null)
            {
                return;
            }
            view.Dispatcher.Invoke(() => view.CloseWithResult(true));
        }

        /// <summary>
        /// Power in watts sent to the trainer before each calibration start.
        /// </summary>
        const int PreparationPower = 100;
        /// <summary>
        /// This and ShowFinishInstruction are true only in the failed step, split by whether the
        /// controller supplied an instruction text.
        /// </summary>
        public bool ShowFailInstruction
        {
            get
            {
                return !string.IsNullOrEmpty(CalibrationFailInstruction) && Step == STEP_FAILED;
            }
        }
        public bool ShowFinishInstruction
        {
            get
            {
                return string.IsNullOrEmpty(CalibrationFailInstruction) && Step == STEP_FAILED;
            }
        }
        /// <summary>
        /// Written only inside StatusToStep for a Failed status, where it keeps its last value.
        /// OnCalibrationChanged raises its notification.
        /// </summary>
        public String CalibrationFailInstruction { get; private set; }


        /// <summary>
        /// Idle and WaitingStartOfCalibration both map to STEP_START. Success depends on whether a
        /// training user is attached, and Failed also copies the controller's instruction text. Any
        /// other status throws ArgumentException.
        /// </summary>
        private int StatusToStep(dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus status)
        {
            switch (status)
            {
                case dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.StatusNotSupported:
                    return STEP_NOTSUPPORTED;
                case dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Checking:
                    return STEP_CHECK;
                case dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Idle:
                    return STEP_START;
                case dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.WaitingStartOfCalibration:
                    return STEP_START;
                case dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Sprint:
                    return STEP_PROGRESS;
                case dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Rolling:
                    return STEP_STOP;
                case dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Success:
                    if(user != null)
                    {
                        return STEP_HOT_CALIBRATION_SUCCESS;
                    }
                    return STEP_SUCESS;
                case dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Failed:
                    CalibrationFailInstruction = _controller.CalibrationFailInstruction;
                    return STEP_FAILED;
                default:
                    throw new ArgumentException("Unknown status " + status);
            }
        }
    }

}
