/*
 * Tracks the logged user's devices for the status bar: whether a trainer is connected and its
 * name, which of four attributes (speed, power, cadence, heart rate) have a connected source, and
 * whether a remote control is connected. Load switches to the new user's device manager and moves
 * the add, remove and connection-status handlers to it; each of those events runs ReloadDevices,
 * which recomputes everything from the current device list. ReloadDevices publishes
 * BikeDevicesChangedMessage first and RefreshTrainerMessage last, which the dashboard uses to
 * update its trainer state.
 */
using Caliburn.Micro;
using alroVel;
using alroVel.Device;
using alroVel.User;
using alroVel.User.Bike;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using EvriNia.Main;
using EvriNia.Settings.Bike;

namespace EvriNia.Dashboard
{
    public class StatusBarViewModel : SubscribedViewModelBase, IHandle<SensorsSettingsVisibleMessage>
    {
        private dravivioUser _owner;
        private dravivioBike _bike;
        private dravivioDeviceMainManager _deviceManager;
        private readonly BindableCollection<dravivioBike> _bikes = new BindableCollection<dravivioBike>();
        private bool? _isTrainer;
        private string _trainerName;
        private bool? _isRemoteControl;
        /// <summary>
        /// Keeps the display order of the four attributes; the dictionary below holds the same
        /// objects keyed by attribute for lookup during reload.
        /// </summary>
        private readonly List<AttributeValueNotify<bool?>> _attrs;
        private readonly Dictionary<dravivioAttribute, AttributeValueNotify<bool?>> _attrsDictionary;
        private bool _isEditEnabled = true;

        public DeviceInterfacesViewModel DeviceInterfaces { get; } = new DeviceInterfacesViewModel();

        public StatusBarViewModel(dravivioUsersManager usersManager)
        {
            _attrs = new List<AttributeValueNotify<bool?>>(4);
            _attrs.Add(new AttributeValueNotify<bool?>(dravivioAttribute.SpeedInKmh));
            _attrs.Add(new AttributeValueNotify<bool?>(dravivioAttribute.Power));
            _attrs.Add(new AttributeValueNotify<bool?>(dravivioAttribute.Cadence));
            _attrs.Add(new AttributeValueNotify<bool?>(dravivioAttribute.HeartRate));

            _attrsDictionary = new Dictionary<dravivioAttribute, AttributeValueNotify<bool?>>(_attrs.Count);
            foreach (var a in _attrs)
            {
                _attrsDictionary.Add(a.Attribute, a);
            }

            // The handler is attached before the first Load, so every later login change re-runs
            // Load with the new user.
            usersManager.LoggedUserChanged += UsersManager_LoggedUserChanged;
            Load(usersManager.LoggedUser);
        }

        public BindableCollection<dravivioBike> Bikes { get { return _bikes; } }
        public bool? IsTrainer
        {
            get { return _isTrainer; }
            set
            {
                _isTrainer = value;
                NotifyOfPropertyChange(nameof(IsTrainer));
            }
        }
        public string TrainerName
        {
            get { return _trainerName; }
            set
            {
                _trainerName = value;
                NotifyOfPropertyChange(nameof(TrainerName));
            }
        }


        public List<AttributeValueNotify<bool?>> Attrs { get { return _attrs; } }

        public bool? IsRemoteControl
        {
            get { return _isRemoteControl; }
            set
            {
                _isRemoteControl = value;
                NotifyOfPropertyChange(nameof(IsRemoteControl));
            }
        }

        public bool IsEditEnabled
        {
            get { return _isEditEnabled; }
            set
            {
                _isEditEnabled = value;
                NotifyOfPropertyChange(nameof(IsEditEnabled));
            }
        }

        private void UsersManager_LoggedUserChanged(dravivioUser oldUser, dravivioUser newUser)
        {
            Load(newUser);
        }

        private void UnregisterDeviceManagerEvents()
        {
            if (_deviceManager != null)
            {
                _deviceManager.DeviceAdded -= DeviceManager_DevicesChanged;
                _deviceManager.DeviceRemoved -= DeviceManager_DevicesChanged;
                _deviceManager.DeviceConnectionStatusChanged -= DeviceManager_DevicesChanged;
            }
        }

        private void RegisterDeviceManagerEvents()
        {
            if (_deviceManager != null)
            {
                _deviceManager.DeviceAdded += DeviceManager_DevicesChanged;
                _deviceManager.DeviceRemoved += DeviceManager_DevicesChanged;
                _deviceManager.DeviceConnectionStatusChanged += DeviceManager_DevicesChanged;
            }
        }
        private void Load(dravivioUser owner)
        {
            _owner = owner;
            _bike = _owner?.Bike;
            // Handlers are removed from the old manager before the field is replaced, so a
            // previous user's device events stop reaching this view model; a null user leaves no
            // manager and no handlers.
            UnregisterDeviceManagerEvents();
            _deviceManager = _owner?.DeviceManager;
            RegisterDeviceManagerEvents();

            ReloadDevices();
            DeviceInterfaces.Reload(_deviceManager);
        }

        private void ReloadDevices()
        {
            _messenger.PublishOnUIThread(new BikeDevicesChangedMessage());
            var trainer = _deviceManager?.Trainer;
            IsTrainer = trainer?.IsConnected;
            TrainerName = trainer?.TrainerType.GetFullName(true);
            // All four attributes are reset to null, meaning no device supports them, before the
            // device loop below marks them.
            ClearAttrs();
            if (_deviceManager == null)
            {
                return;
            }
            // isremote stays null with no remote control, becomes true once any remote is
            // connected and then cannot be overwritten, and is false when remotes exist but none
            // is connected.
            bool? isremote = null;
            foreach (dravivioDevice d in _deviceManager.Devices)
            {
                bool connected = d.ConnectionStatus == dravivioDeviceConnectionStatus.Connected;
                if (d.DeviceInfo.IsRemoteControl && isremote != true)
                {
                    isremote = connected;
                }
                foreach (dravivioAttribute attr in d.DeviceInfo.SupportedAttributes)
                {
                    SetAttrConnected(attr, connected);
                }
            }
            IsRemoteControl = isremote;

            _messenger.PublishOnUIThread(new RefreshTrainerMessage());
        }

        private void DeviceManager_DevicesChanged(dravivioDevice dev)
        {
            ReloadDevices();
        }



        private void ClearAttrs()
        {
            foreach (AttributeValueNotify<bool?> attr in _attrsDictionary.Values)
            {
                attr.Value = null;
            }
        }

        /// <summary>
        /// Attributes outside the four tracked ones are ignored. A true value is never lowered, so
        /// an attribute is true if any supporting device is connected; e.g. a disconnected power
        /// meter read after a connected trainer leaves Power true.
        /// </summary>
        private void SetAttrConnected(dravivioAttribute attr, bool connected)
        {
            AttributeValueNotify<bool?> value;
            if (!_attrsDictionary.TryGetValue(attr, out value))
                return;
            if (value.Value == true)
                return;
            value.Value = connected;
        }

        public void ShowTrainerAndSensorsSettings()
        {
            NotificationHide();
            var view = new BikeEditView();
            view.ShowInDialog();
        }

        /// <summary>
        /// IsEditEnabled is false while sensor settings are visible and returns to true when they
        /// are hidden.
        /// </summary>
        public void Handle(SensorsSettingsVisibleMessage message)
        {
            IsEditEnabled = !message.IsVisible;
        }
    }
}
