/*
 * Backs a bike settings editor. On load it copies the logged user's bike into its own properties
 * through the mapper, takes an edit fingerprint and subscribes to the user's device manager. It
 * then fills bound lists of sensors and gears. On unload it unsubscribes, maps the properties back
 * onto the bike and saves only when the fingerprint shows a change. Weight and wheel perimeter
 * each keep a stored value next to a display value scaled for the user. Gear edits update the
 * bike's list and the bound copy together, and device add or remove events rebuild the sensors and
 * the trainer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Caliburn.Micro;
using alroVel.Device;
using alroVel.Device.Trainer;
using alroVel.User;
using alroVel.User.Bike;
using EvriNia.Controls;
using EvriNia.Helper;
using alroVel;
using alroVel.Synchronization;
using Sydenor;
using EvriNia.Container;

namespace EvriNia.Settings.Bike
{
    public class BikeEditViewModel : SubscribedViewModelBase, IHandle<OnExitMessage>
    {
        private dravivioBike _bike;
        private dravivioUser _owner;
        private dravivioDeviceTrainer _trainer;
        private dravivioDeviceMainManager _deviceManager;
        private dravivioUser.dravivioUserUnitSystem _unitSystem;
        private float _weightGui;
        /// <summary>
        /// Snapshot of the bike taken on load that Save compares against; while it is null, Save
        /// never calls the bike's save.
        /// </summary>
        dravivioEditFingerPrint editFingerPrint = null;

        private bool _supportGearing;

        private ObservableCollection<dravivioDevice> _sensors = new ObservableCollection<dravivioDevice>();
        private ObservableCollection<dravivioGear> _gears = new ObservableCollection<dravivioGear>();

        private readonly DialogService _dialogService;

        public BikeEditViewModel(
            IEventAggregator messenger, DialogService dialogService, dravivioUsersManager usersManager)
        {
            _dialogService = dialogService;
            // The bike, owner and unit system are bound here, so DoLoad can map from the bike
            // without a separate WithUser call.
            WithUser(usersManager.LoggedUser);
        }

        public bool UseBlueGigaEnabled => _deviceManager?.BleManagerSupported ?? false;

	    public bool UseBlueGiga
	    {
		    get => _deviceManager?.SwitchUseBlueGiga??false;

		    set
		    {
				// With no manager or an unchanged value the manager is left untouched, so the
				// switch is only written on a real change.
				if (_deviceManager == null || _deviceManager.SwitchUseBlueGiga == value) return;

		        _deviceManager.SwitchUseBlueGiga = value;
		    }
	    }

        public string UseBlueGigaText
        {
            get {
                // Three texts: not supported; supported and present; or supported but
                // WinBlePresent false, which is the base text with a suffix in brackets.
                if(!UseBlueGigaEnabled) return Resources.txtWinBleNotSupported;
                return WinBlePresent ? Resources.txtUseBlueGiga : $"{Resources.txtUseBlueGiga} ({Resources.txtWinBleNotPresent})";
            }
        }

        private bool WinBlePresent => _deviceManager != null && _deviceManager.BLEManager.IsBlePresent;

        public string TrainerFullName => TrainerType?.GetFullName(true);

        public dravivioBike Bike => _bike;

        public dravivioDeviceMainManager DeviceManager => _deviceManager;

        public float Weight { get; set; }

        public float WeightGui
        {
            get => _weightGui;
            set
            {
                // The allowed range is 5 to 50 in metric units, converted to the display unit and
                // rounded inward so both bounds stay reachable; with a factor of 2.2 it becomes 11
                // to 110.
                Validations.CheckMinMax<double>(
                    value, 
                    Math.Ceiling(ConvertWeightFromMetric(5)), 
                    Math.Floor(ConvertWeightFromMetric(50)));
                _weightGui = value; 
                // Weight keeps the metric value, rounded to two decimals, alongside the display
                // value the user typed.
                Weight = (float)Math.Round(UnitHelper.ConvertUnitToMetric(
                    UnitHelper.Quantity.Weight, value, _unitSystem), 2);
                NotifyOfPropertyChange(() => WeightGui);
            }
        }

        public string WeightSymbol => UnitHelper.GetUnitSymbol(UnitHelper.Quantity.Weight, _unitSystem);

        public float Perimeter { get; set; }

        public float PerimeterGui
        {
            // The display value is Perimeter times 1000, so an entry of 2096 stores 2.096; entries
            // are checked against 50 to 3000 before storing.
            get { return Perimeter * 1000; }
            set
            {
                Validations.CheckMinMax<float>(value, 50, 3000);
                Perimeter = value / 1000;
                NotifyOfPropertyChange(() => PerimeterGui);
            }
        }

        public dravivioDeviceTrainer Trainer
        {
            get => _trainer;
            private set
            {
                // TrainerType and TrainerFullName are derived from the trainer, so both are
                // notified together with it.
                _trainer = value;
                NotifyOfPropertyChange(() => Trainer);
                NotifyOfPropertyChange(() => TrainerType);
                NotifyOfPropertyChange(() => TrainerFullName);
            }
        }

        public dravivioTrainerType TrainerType => _trainer?.TrainerType;

        public bool SupportGearing
        {
            get => _supportGearing;
            set
            {
                _supportGearing = value; 
                NotifyOfPropertyChange(() => SupportGearing);
            }
        }

        public ObservableCollection<dravivioDevice> Sensors => _sensors;

        public ObservableCollection<dravivioGear> Gears => _gears;

        public dravivioUser User { get; private set; }

        public BikeEditViewModel WithUser(dravivioUser user)
        {
            _bike = user.Bike;
            _owner = user;
            _unitSystem = user.UnitSystem;
            User = user;
            // Returns itself so the call can be chained after construction.
            return this;
        }

        public void SetWeightGui()
        {
            // Writes the backing field directly, so values that come from the bike bypass the
            // range check in the WeightGui setter.
            _weightGui =
                ConvertWeightFromMetric(Weight);
            NotifyOfPropertyChange(() => WeightGui);
        }


        float ConvertWeightFromMetric(float weight)
        {
            return (float)Math.Round(UnitHelper.ConvertUnitFromMetric(
                UnitHelper.Quantity.Weight, weight, _unitSystem), 2);
        }

        public void TrainerDetail(dravivioDevice trainer)
        {
			NotificationHide();
	        var sensorDetail = IoC.Get<SensorDetailViewModel>();
			sensorDetail.WithTrainer(trainer);
			SensorDetailView.ShowInDialog(sensorDetail);
        }

        public void DeleteSensor(dravivioDevice sensor)
        {
            _deviceManager.DestroyDevice(sensor);
        }

        public void SensorDetail(dravivioDevice sensor)
        {
			// The trainer's resistance controller opens in the trainer detail view instead of the
			// plain sensor view; a null sensor falls through to the sensor view.
			if (_trainer != null
				&& Trainer.ResistanceControllerDevice == sensor
				&& sensor != null)
			{
				TrainerDetail(sensor);
				return;
			}

			NotificationHide();
	        var sensorDetail = IoC.Get<SensorDetailViewModel>();
			sensorDetail.WithSensor(sensor);
			SensorDetailView.ShowInDialog(sensorDetail);
		}

        public void NewGear()
        {
            // The first gear starts at 34/34; each later one copies the last front count and takes
            // one fewer rear count, never below 10, so 50/11 is followed by 50/10 and 50/10 by
            // another 50/10.
            dravivioGear gear = _gears.LastOrDefault() == null
					   ? new dravivioGear(34, 34)
					   : new dravivioGear(_gears.LastOrDefault().FrontCount, Math.Max(_gears.LastOrDefault().RearCount - 1, 10));
			// The bike's list and the bound collection change together so the view and the saved
			// bike stay in step.
			_bike.Gears.Add(gear);
			_gears.Add(gear);
        }

        public void DeleteGear(dravivioGear gear)
        {
            _bike.Gears.Remove(gear);
            _gears.Remove(gear);
        }

        protected override void DoLoad()
        {
            base.DoLoad();

            NotificationHide();
            _messenger.PublishOnUIThread(new SensorsSettingsVisibleMessage(true));
            // The mapper fills the bound properties from the bike; SetWeightGui then derives the
            // display weight from the mapped Weight.
            AutoMapperConfig.Mapper.Map(_bike, this);
            SetWeightGui();
            // The fingerprint records the bike as it was loaded, before any edit reaches it
            // through Save.
            LoadEditFingerPrint();

            _unitSystem = _owner.UnitSystem;
            _deviceManager = _owner.DeviceManager;
          
            if (_deviceManager != null)
            {
                // These handlers are removed again in DoUnload, so the manager stops calling into
                // an editor that is no longer shown.
                _deviceManager.DeviceAdded += DeviceManager_DeviceChanged;
                _deviceManager.DeviceRemoved += DeviceManager_DeviceChanged;
                _deviceManager.PropertyChanged += _deviceManager_PropertyChanged;
                // The one-time hardware check runs only when the adapter object exists and is not
                // already switched on.
                if (_deviceManager.BlueGiga != null && !_deviceManager.SwitchUseBlueGiga)
                    _deviceManager.BlueGiga.CheckHwOneTime();
                _deviceManager.BLEManager.BleStateChanged -= BleStateChanged;
            } else dravivioLogger.GetLogger(this).Error($"User has no DeviceManager, user={_owner.UserName}");

            // Trainer and sensors are read from the manager, so they load only after it is
            // assigned above.
            LoadTrainer();
            LoadSensors();
            LoadGears();
            
            NotifyOfPropertyChange(nameof(UseBlueGiga));
            Refresh();
        }

        void _deviceManager_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Relays the manager's switch change as a UseBlueGiga change, so the bound view
            // follows changes made elsewhere.
            if (e.PropertyName == nameof(dravivioDeviceMainManager.SwitchUseBlueGiga))
                NotifyOfPropertyChange(nameof(UseBlueGiga));
        }

        private void BleStateChanged(object sender, object e)
        {
            // Force refresh.
            NotifyOfPropertyChange(nameof(UseBlueGiga));
        }

        protected override void DoUnload()
        {
            base.DoUnload();
            _messenger.PublishOnUIThread(new SensorsSettingsVisibleMessage(false));

            if (_deviceManager != null)
            {
                _deviceManager.DeviceAdded -= DeviceManager_DeviceChanged;
                _deviceManager.DeviceRemoved -= DeviceManager_DeviceChanged;
                _deviceManager.PropertyChanged -= _deviceManager_PropertyChanged;
            }
            
            // Save maps this model back onto the bike first; clearing the fingerprint afterwards
            // means a second Unload, such as from OnExitMessage, maps again but does not save
            // again.
            Save();
            ClearEditFingerPrint();
        }

        public void LoadTrainer()
        {
            // With no manager there is no trainer, and SupportGearing falls back to false.
            Trainer = _deviceManager?.Trainer;
            SupportGearing = _trainer != null && _trainer.SupportGearing;
        }

        private void LoadSensors()
        {
            // The list is rebuilt from scratch on every device change, so removed devices
            // disappear and the order follows the manager.
            _sensors.Clear();
            if (_deviceManager == null)
                return;
            foreach (dravivioDevice device in _deviceManager.Devices)
            {
                _sensors.Add(device);
            }
        }

        private void LoadGears()
        {
            _gears.Clear();
            foreach (dravivioGear gear in _bike.Gears)
            {
                _gears.Add(gear);
            }
        }

        private void Save()
        {
            AutoMapperConfig.Mapper.Map(this, _bike);
            // The bike is saved only when a fingerprint exists and the bike reports a change
            // against it.
            if (editFingerPrint != null && _bike.ShouldBeSaved(editFingerPrint))
            {
                _bike.Save();
            }
        }

        void LoadEditFingerPrint()
        {
            editFingerPrint = _bike.CreateEditFingerPrint();
        }

        public void ClearEditFingerPrint()
        {
            editFingerPrint = null;
        }

        private void DeviceManager_DeviceChanged(dravivioDevice dev)
        {
            // Adding or removing a device can change which device is the trainer, so both are
            // reloaded.
            LoadSensors();
            LoadTrainer();
        }

        public void Handle(OnExitMessage message)
        {
            // Exiting runs the same unload path as closing the editor, including the save.
            Unload();
        }
    }
}
