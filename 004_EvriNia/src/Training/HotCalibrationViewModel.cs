using System;
using Caliburn.Micro;
using alroVel.Training;

namespace EvriNia.Training
{
    /// <summary>
    /// Calibration of the trainer during a ride, once it has been ridden long enough to be warm.
    /// </summary>
    public class HotCalibrationViewModel : PropertyChangedBase
    {
        /// <summary>
        /// Ride time before calibration is offered. It is compared as 600 seconds against the
        /// training's elapsed time.
        /// </summary>
        public static readonly TimeSpan WarmUpTime = TimeSpan.FromMinutes(10);

        private readonly dravivioTraining _training;
        private readonly Action _startCalibration;
        private bool _isAfterInit;

        public HotCalibrationViewModel(dravivioTraining training, Action startCalibration)
        {
            _training = training;
            _startCalibration = startCalibration;
            _training.TrainingTimeChanged += Training_TrainingTimeChanged;
        }

        /// <summary>The trainer is warm: it can be calibrated.</summary>
        public bool IsAfterInit
        {
            get { return _isAfterInit; }
            private set
            {
                _isAfterInit = value;
                NotifyOfPropertyChange();
            }
        }

        public void StartCalibration()
        {
            _startCalibration();
        }

        private void Training_TrainingTimeChanged(dravivioTraining training)
        {
            // Once set, the flag never goes back. The handler unsubscribes itself so it no longer
            // runs on every time tick.
            if (IsAfterInit || training.ElapsedTime < WarmUpTime.TotalSeconds)
                return;
            IsAfterInit = true;
            _training.TrainingTimeChanged -= Training_TrainingTimeChanged;
        }
    }
}
