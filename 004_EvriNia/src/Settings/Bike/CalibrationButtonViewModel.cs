/*
 * Tells the view whether the logged-in user's current trainer can be roll-down calibrated, and
 * asks the view to open the calibration dialog for it. The constructor subscribes to the event
 * aggregator. The trainer is read again when the view calls OnLoaded and on every
 * BikeDevicesChangedMessage. It is cached in _trainer for CalibrateTrainer.
 */
using System;

using Caliburn.Micro;

using alroVel;
using alroVel.User;
using alroVel.Device;
using alroVel.Device.Controller;

namespace EvriNia.Settings.Bike
{
    public class CalibrationButtonViewModel : ViewAware, IHandle<BikeDevicesChangedMessage>
    {
        private bool _canCalibrateTrainer;
        public bool CanCalibrateTrainer
        {
            get { return _canCalibrateTrainer; }
            private set { _canCalibrateTrainer = value; NotifyOfPropertyChange(nameof(CanCalibrateTrainer)); }
        }

        private dravivioUser _user;
        private dravivioDeviceTrainer _trainer;

        public CalibrationButtonViewModel(dravivioApplicationBackend appBackend, IEventAggregator messenger)
        {
            _user = appBackend.LoggedUser;
            messenger.Subscribe(this);
        }

        public void CalibrateTrainer()
        {
            (GetView() as CalibrationButtonView).OpenCalibrationDialog(_trainer);
        }

        public void OnLoaded()
        {
            CheckTrainer();
        }

        public void Handle(BikeDevicesChangedMessage message)
        {
            CheckTrainer();
        }

        private void CheckTrainer()
        {
            // A null DeviceManager or trainer leaves _trainer null, and IsValidDevice then returns
            // false, so the button is disabled.
            _trainer = _user.DeviceManager?.Trainer;
            CanCalibrateTrainer = CalibrationDialogViewModel.IsValidDevice(_trainer);
        }

    }
}
