/*
 * Backs the sensor and trainer detail window with live readings for four attributes, device
 * information items, firmware update availability, crank length and manual zero. Assigning Device,
 * usually through WithSensor or WithTrainer, first releases everything tied to the previous
 * device. It then subscribes to the new device's readings and supported attributes and creates an
 * information provider, an update controller and a power meter controller. Readings pass from
 * NewValue through the attribute dictionary into fixed slots as formatted strings. Crank length
 * and zero requests are asynchronous: starting one shows progress on InfoWindow, and the matching
 * finished handler hides it and reports the result.
 */
using alroVel;
using alroVel.Device;
using alroVel.Device.BLE.BrinedexUpdateFW;
using alroVel.Device.Controller;
using alroVel.Device.Controller.DeviceInformation;
using alroVel.User;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using EvriNia.Controls;
using EvriNia.Main;
using EvriNia.Settings;
using EvriNia.Settings.BrinedexFWUpdate;

namespace EvriNia.Settings.Bike
{
    public class SensorDetailViewModel : ViewModelBase
    {
        /// <summary>
        /// The four reading slots in display order; a slot whose Value is null is left out of
        /// CurrentValues.
        /// </summary>
        private IList<AttributeValueNotify<string>> _currentValues;
        /// <summary>
        /// The same slot objects keyed by attribute, so an incoming reading finds its slot
        /// directly; attributes without a slot are ignored.
        /// </summary>
        private Dictionary<dravivioAttribute, AttributeValueNotify<string>> _currentValuesDictionary;

        dravivioUser _user;
        dravivioUser.dravivioUserUnitSystem _unitSystem;

        dravivioDevice _device;

        dravivioDeviceInformationProvider infoProvider;
        BrinedexDeviceUpdateController brinedexUpdate;
        dravivioDevicePowerMeterController powerController;

        List<dravivioDeviceInformationDisplayItem> infoItems = new List<dravivioDeviceInformationDisplayItem>();

        CalibrationButtonViewModel _calibrationButton;
        bool _brinedexUpdateAvailable;
        /// <summary>
        /// Records that the update entered DFUActive while this model listened, which changes when
        /// a finished update closes the window.
        /// </summary>
        bool dfuCalled = false;

        float _crankLength;
        /// <summary>
        /// True while the shown crank length differs from what was last read from or written to the
        /// device; it enables the set action.
        /// </summary>
        bool _canSetCrankLengthGuiEnabled;

        public SensorDetailViewModel(dravivioUsersManager usersManager, CalibrationButtonViewModel calibrationButton)
        {
            _user = usersManager.LoggedUser;
            // Captured once and used for every speed value and speed unit label.
            _unitSystem = _user.UnitSystem;

            _calibrationButton = calibrationButton;

            _currentValues = new List<AttributeValueNotify<string>>(4); // heartate, speed, cadence, power
            _currentValues.Add(new AttributeValueNotify<string>(dravivioAttribute.Heartrate));
            _currentValues.Add(new AttributeValueNotify<string>(dravivioAttribute.Speed));
            _currentValues.Add(new AttributeValueNotify<string>(dravivioAttribute.Cadence));
            _currentValues.Add(new AttributeValueNotify<string>(dravivioAttribute.Power));

            // Built from the same objects as the list, so a slot updated through the dictionary is
            // what bindings on CurrentValues see.
            _currentValuesDictionary = new Dictionary<dravivioAttribute, AttributeValueNotify<string>>(_currentValues.Count);
            foreach (var val in _currentValues)
            { _currentValuesDictionary.Add(val.Attribute, val); }
        }

        // OVERRIDE
        public IInfoWindow InfoWindow { protected get; set; }

        public object CalibrationButton
        { get { return _calibrationButton; } }

        public bool IsTrainer { get; private set; }

        public dravivioDevice Device
        {
            get { return _device; }
            set
            {
                // value must not be null; the old device is unloaded before the field changes, so
                // its handlers and controllers are released against the old device.
                Preconditions.CheckArgumentNotNull(value);
                UnloadDevice();
                _device = value;

                dravivioCollectionNotificator<dravivioAttribute> supported = _device.DeviceInfo.SupportedAttributes;
                supported.ItemAdded += SupportedAttributes_ItemsChanged;
                supported.ItemRemoved += SupportedAttributes_ItemsChanged;

                _device.NewValue += Device_NewValue;

                // Needs _device already assigned; it fills the slots from the device's current
                // readings before any live value arrives.
                ReloadAttributes();

                // other actions

                infoProvider = new dravivioDeviceInformationProvider(_device);
                infoProvider.ItemsRefreshed += infoProvider_ItemsRefreshed;

                brinedexUpdate = new BrinedexDeviceUpdateController(_device, _user.Email, dravivioApplicationBackendConfig.AppVersion);
                brinedexUpdate.onStatusChanged += brinedexUpdate_onStatusChanged;

                powerController = new dravivioDevicePowerMeterController(_device);
                powerController.onManualZeroSetupFinished += PowerController_onManualZeroSetupFinished;
                powerController.OnCrankLengthGetFinished += PowerController_OnCrankLengthGetFinished;
                powerController.OnCrankLengthSetFinished += PowerController_OnCrankLengthSetFinished;

                // Asks the device for its crank length; the answer arrives in
                // PowerController_OnCrankLengthGetFinished.
                powerController.StartCrankLegthRequest();

                // incorrectly initalized at the late moment (after view attached)
                NotifyOfPropertyChange(() => this.SupportManualZero);
            }
        }

        /// <summary>
        /// Returns a copy via ToList, so a binding enumerating it is unaffected while
        /// infoProvider_ItemsRefreshed clears and refills infoItems.
        /// </summary>
        public IEnumerable<dravivioDeviceInformationDisplayItem> CurrentInfoValues
        { get { return infoItems.ToList(); } }

        // WPF
        public IEnumerable<AttributeValueNotify<string>> CurrentValues
        { get { return _currentValues.Where(cv => cv.Value != null); } }

        /// <summary>
        /// True when the update controller reports UpdateNeeded or UpdateRequired; set only by
        /// brinedexUpdate_onStatusChanged.
        /// </summary>
        public bool BrinedexUpdateAvailable
        {
            get { return _brinedexUpdateAvailable; }

            private set
            {
                if (_brinedexUpdateAvailable == value) { return; }

                _brinedexUpdateAvailable = value;
                NotifyOfPropertyChange("BrinedexUpdateAvailable");
            }
        }

        public bool IPAddressEditable
        { get { return Device is alroVel.Device.IP.dravivioDeviceIP; } }

        /// <summary>
        /// Reads and writes the ID value of an IP device; for other device types it returns null
        /// and ignores writes.
        /// </summary>
        public string IPAddress
        {
            get
            {
                var ipDevice = Device as alroVel.Device.IP.dravivioDeviceIP;
                if (ipDevice == null) { return null; }

                return ipDevice.DeviceInfo.DeviceID.IDValue;
            }

            set
            {
                var ipDevice = Device as alroVel.Device.IP.dravivioDeviceIP;
                if (ipDevice == null) { return; }

                ipDevice.DeviceInfo.DeviceID.IDValue = value;
                // show that ip is new
                Device.Disconnect();
                // Disconnect then Connect, in this order, so the connection is rebuilt after the
                // ID has changed.
                Device.Connect();
            }
        }

        public bool SupportCrankLength
        {
            get
            {
                if (powerController == null) { return false; }
                return powerController.SupportCrankLength;
            }
        }

        public float CrankLength
        {
            get { return _crankLength; }

            set
            {
                // The early return matters: without it, repeating the current value would
                // re-enable the set action.
                if (_crankLength == value) { return; }
                _crankLength = value;
                // Any change, whether typed by the user or read from the device, enables setting;
                // the finished handlers turn it off afterwards.
                CanSetCrankLengthGui = true;
                NotifyOfPropertyChange(() => this.CrankLength);
            }
        }

        public bool CanSetCrankLengthGui
        {
            get { return _canSetCrankLengthGuiEnabled; }

            set
            {
                if (_canSetCrankLengthGuiEnabled == value) { return; }

                _canSetCrankLengthGuiEnabled = value;
                NotifyOfPropertyChange(() => this.CanSetCrankLengthGui);
            }
        }

        /// <summary>
        /// False for the trainer's own resistance controller device and false before a power
        /// controller exists; otherwise the controller decides.
        /// </summary>
        public bool SupportManualZero
        {
            get
            {
                // we can't perform zero in trainer mode ever
                if ((_user.DeviceManager != null) && (_user.DeviceManager.Trainer != null)
                    && (_user.DeviceManager.Trainer.ResistanceControllerDevice == Device))
                { return false; }

                if (powerController == null) { return false; }
                return powerController.SupportManualZero;
            }
        }

        public SensorDetailViewModel WithSensor(dravivioDevice device)
        {
            Device = device;
            IsTrainer = false;
            // Sensors get no calibration button, so CalibrationButton returns null; WithTrainer
            // keeps the one passed to the constructor.
            _calibrationButton = null;
            return this;
        }

        public SensorDetailViewModel WithTrainer(dravivioDevice device)
        {
            Device = device;
            IsTrainer = true;
            return this;
        }

        #region Actions

        /// <summary>
        /// Only devices of the type checked below are updated here; any other device gets an info
        /// message and nothing starts.
        /// </summary>
        public void BrinedexUpdate()
        {
            if (!(Device is alroVel.Device.BlueGiga.dravivioDeviceBlueGiga))
            {
                NotificationInfo(Resources.txtUpdateAvailableViaBlueGiga);
                return;
            }
            var devMngr = _user.DeviceManager;
            brinedexUpdate.StartUpdateFirmware(devMngr);

            var updateModel = Caliburn.Micro.IoC.Get<EvriNia.Settings.BrinedexFWUpdate.BrinedexFWUpdateViewModel>();
            // The update view model now drives this controller. Detaching its handler and clearing
            // the field stops this model from reacting to its statuses and keeps UnloadDevice from
            // disposing it.
            updateModel.SetUpdater(brinedexUpdate);

            UnloadInfoProvider();

            // we disconnects this event, if we call this method from BT
            brinedexUpdate.onStatusChanged -= brinedexUpdate_onStatusChanged;
            brinedexUpdate = null;

            var infoWindow = new InfoWindow
            {
                Title = EvriNia.Settings.Bike.Resources.txtFirmwareUpdateWinTitle,
                MainContent = new BrinedexDeviceFWUpdate() { DataContext = updateModel }
            };

            // Closes the current detail window before the modal update window opens; InfoWindow
            // must already be set.
            InfoWindow.Close();
            infoWindow.SetIconPath("vt_trainer");
            infoWindow.ShowDialog();
        }

        private void PowerController_onManualZeroSetupFinished(dravivioDevice dev, bool success, string resultMessage)
        {
            // InfoWindow must be set before a zero or crank length request starts, since these
            // handlers use it without a null check.
            InfoWindow.ProgressVisible = false;

            if (success)
            { NotificationInfo(Resources.ManualZeroSuccess); return; }

            NotificationError(Resources.ManualZeroFailed);
        }

        private void PowerController_OnCrankLengthSetFinished(dravivioDevice dev, bool success, string resultMessage)
        {
            InfoWindow.ProgressVisible = false;

            if (success)
            { NotificationInfo(Resources.txtCrankLengthSetSuccess); }
            else
            {
                // On failure the field reverts to the power controller's value. That assignment
                // re-enables the set action, so the last line of this handler turns it off again.
                CrankLength = powerController.CrankLength;
                NotificationError(resultMessage);
            }

            CanSetCrankLengthGui = false;
        }

        private void PowerController_OnCrankLengthGetFinished(dravivioDevice dev, bool success, string resultMessage)
        {
            if (success)
            {
                // Example: the device replies 172.5 while the field holds 0. The setter stores
                // 172.5 and enables setting, and the next line disables it again because the value
                // came from the device.
                CrankLength = powerController.CrankLength;
                CanSetCrankLengthGui = false;
            }

            // Raised on success and on failure, so the view re-reads SupportCrankLength once the
            // request has finished.
            NotifyOfPropertyChange(() => this.SupportCrankLength);
        }

        public void SetCrankLengthGui()
        {
            // Does nothing without a controller, or when the value has not changed since the last
            // read or write.
            if ((powerController == null) || (!CanSetCrankLengthGui))
            { return; }

            bool result = powerController.BeginSetCrankLength(CrankLength);

            // Progress is shown only if the request started;
            // PowerController_OnCrankLengthSetFinished hides it.
            if (result)
            { InfoWindow.ProgressVisible = true; }
        }

        public void PerformManualZero()
        {
            if (powerController == null) { return; }

            bool result = powerController.BeginSetManualZero();
            if (result)
            {
                // show progress
                InfoWindow.ProgressVisible = true;
            }
        }

        #endregion

        #region Event handlers

        void brinedexUpdate_onStatusChanged(BrinedexDeviceUpdateController value)
        {
            // Recomputed on every status, so leaving the update states turns the flag off again.
            BrinedexUpdateAvailable = (value.Status == BrinedexDeviceUpdateController.UpdateStatus.UpdateNeeded)
                || (value.Status == BrinedexDeviceUpdateController.UpdateStatus.UpdateRequired);

            if (value.Status == BrinedexDeviceUpdateController.UpdateStatus.DFUActive)
            { dfuCalled = true; }

            if (value.Status == BrinedexDeviceUpdateController.UpdateStatus.UpdateCompleted
                || value.Status == BrinedexDeviceUpdateController.UpdateStatus.UpdateCanceled
                || value.Status == BrinedexDeviceUpdateController.UpdateStatus.UpdateFailed)
            {
                // After DFUActive was seen, any finished status closes the window. Otherwise it
                // closes only when the controller reports a recovery mode other than NoRecovery.
                if (dfuCalled)
                {
                    if (InfoWindow != null)
                    {
                        InfoWindow.Close();
                    }
                }
                else
                {
                    if (value.RecoveryMode != BrinedexDeviceUpdateController.RecoveryModeType.NoRecovery)
                    {
                        if (InfoWindow != null)
                        {
                            InfoWindow.Close();
                        }
                    }
                }

            }
        }

        void infoProvider_ItemsRefreshed(dravivioDeviceInformationProvider value)
        {
            // Cleared before the null check, so once the provider has been unloaded the view is
            // told to show an empty list.
            infoItems.Clear();

            if (infoProvider == null)
            {
                NotifyOfPropertyChange(() => CurrentInfoValues);
                return;
            }

            // Flattens each accessible item's readable values into one list, in provider order.
            foreach (dravivioDeviceInformationItem info in infoProvider.AccessibleItems)
            {
                infoItems.AddRange(info.UserReadableValues);
            }

            NotifyOfPropertyChange(() => CurrentInfoValues);
        }
        #endregion

        protected override void DoUnload()
        {
            // Releases the device subscriptions and controllers before the base unload runs.
            UnloadDevice();
            base.DoUnload();
        }

        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);
        }

        /// <summary>
        /// Reverses what the Device setter attached and does nothing before a device is assigned.
        /// Handlers are removed before each dispose, so no later event reaches this model.
        /// </summary>
        private void UnloadDevice()
        {
            if (_device == null) { return; }

            _device.NewValue -= Device_NewValue;

            dravivioCollectionNotificator<dravivioAttribute> supported = _device.DeviceInfo.SupportedAttributes;
            supported.ItemAdded -= SupportedAttributes_ItemsChanged;
            supported.ItemRemoved -= SupportedAttributes_ItemsChanged;

            UnloadInfoProvider();
            // Skips the update controller if BrinedexUpdate already handed it off and cleared the
            // field.
            UnloadBrinedexUpdate();

            if (powerController != null)
            {
                powerController.onManualZeroSetupFinished -= PowerController_onManualZeroSetupFinished;
                powerController.OnCrankLengthGetFinished -= PowerController_OnCrankLengthGetFinished;
                powerController.OnCrankLengthSetFinished -= PowerController_OnCrankLengthSetFinished;

                powerController.Dispose();
                powerController = null;
            }
        }

        private void UnloadInfoProvider()
        {
            if (infoProvider != null)
            {
                infoProvider.ItemsRefreshed -= infoProvider_ItemsRefreshed;
                infoProvider.Dispose();
                infoProvider = null;
            }
        }

        private void UnloadBrinedexUpdate()
        {
            if (brinedexUpdate != null)
            {
                brinedexUpdate.onStatusChanged -= brinedexUpdate_onStatusChanged;
                brinedexUpdate.Dispose();
                brinedexUpdate = null;
            }
        }

        private void SupportedAttributes_ItemsChanged(object sender, EventArgs e)
        { ReloadAttributes(); }

        private void ReloadAttributes()
        {
            // Clearing first nulls every slot, so attributes the device no longer supports drop
            // out of CurrentValues.
            ClearCurrentValues();

            foreach (dravivioAttribute curAttr in _device.DeviceInfo.SupportedAttributes)
            {
                dravivioDeviceAttributeValue val = _device.GetCurrectValueByAttribute(curAttr);
                // A missing reading is passed as NaN so the attribute still gets a slot value;
                // ConvertAttributeValue then decides through IsValidValue whether to show N/A.
                SetCurrentValue(curAttr, (val == null) ? double.NaN : val.Value);
            }

            NotifyOfPropertyChange(() => CurrentValues);
        }

        private void Device_NewValue(dravivioDeviceAttributeValue val)
        { SetCurrentValue(val.Attribute, val.Value);  }

        private void SetCurrentValue(dravivioAttribute attr, double value)
        {
            AttributeValueNotify<string> anvl;
            // Attributes outside the four slots are dropped here.
            if (!_currentValuesDictionary.TryGetValue(attr, out anvl)) { return; }
            
            anvl.Value = ConvertAttributeValue(attr, value);
        }

        private void ClearCurrentValues()
        {
            foreach (var curVal in _currentValuesDictionary.Values)
            { curVal.Value = null; }
        }

        private string ConvertAttributeValue(dravivioAttribute attr, double value)
        {
            string units = GetAttributeUnits(attr);

            string valueString;

            // invalid
            if (!dravivioAttributeValue.IsValidValue(value))
            { valueString = "N/A"; }
            else
            {
                // Speed is multiplied by 3.6 and passed as km/h for conversion to the user's unit
                // system; for example, 10 becomes 36 before that conversion. Every value is
                // rounded to a whole number by the {0:0} format.
                valueString = (attr == dravivioAttribute.Speed) 
                    ? String.Format("{0:0}", Helper.UnitHelper.ConvertUnitFromMetric(Helper.UnitHelper.Quantity.SpeedKmph, (float)value * 3.6f, _unitSystem))
                    : String.Format("{0:0}", value);
            }

            // Example: a cadence of 89.6 formats as "90 RPM".
            return valueString + " " + units;
        }

        private string GetAttributeUnits(dravivioAttribute attr)
        {
            switch (attr)
            {
                case dravivioAttribute.Heartrate: return "BPM";
                case dravivioAttribute.Speed: return Helper.UnitHelper.GetUnitSymbol(Helper.UnitHelper.Quantity.SpeedKmph, _unitSystem);
                case dravivioAttribute.Cadence: return "RPM";
                case dravivioAttribute.Power: return "W";
                // Other attributes have no unit label.
                default: return null;
            }
        }
    }
}
