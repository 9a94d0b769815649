/*
 * View model for one real partner in a pre-training session. It holds the partner user, the screen
 * chosen for them, and that user's devices with live connection flags. Loading enables the user's
 * device manager and subscribes to its connection changes, then either builds the sensor list or
 * opens the bike settings dialog first. Unloading unsubscribes and disables the manager again, and
 * connection events in between update the matching entries in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using alroVel.Device;
using alroVel.User;
using EvriNia.Controls;
using EvriNia.Helper;
using EvriNia.Settings.Bike;

namespace EvriNia.Routes.PreTraining.RealPartners
{
        public class RealPartnerViewModel : ViewModelBase, IPartnerHolder, IRealPartner
        {
                dravivioUser _user;
                dravivioDeviceMainManager _deviceManager;
                List<ScreenInfo> _screens;
                ScreenInfo _screen;

                /// <summary>
                /// Each entry pairs a device with whether it is connected; the list stays null
                /// until ReloadSensors runs.
                /// </summary>
                List<KeyValueNotify<bool>> _sensorValues;

                /// <summary>
                /// selectedScreens is consulted only to preselect a screen that is not in it.
                /// </summary>
                public RealPartnerViewModel(dravivioUser partner, IList<ScreenInfo> selectedScreens)
                {
                        _user = partner;
                        _screens = ScreenInfo.GetAll().ToList();
                        PreselectScreen(selectedScreens);
                }

                public dravivioUser User
                {
                        get { return _user; }
                }

                public ScreenInfo Screen
                {
                        get { return _screen; }
                        set
                        {
                                _screen = value;
                                NotifyOfPropertyChange(()=>Screen);
                        }
                }

                public IEnumerable<ScreenInfo> Screens
                {
                        get { return _screens; }
                }

                public object GetPartner()
                {
                        return this;
                }

                public List<KeyValueNotify<bool>> SensorValues
                {
                        get { return _sensorValues; }
                        set
                        {
                                _sensorValues = value; 
                                NotifyOfPropertyChange(()=>SensorValues);
                        }
                }

                /// <summary>
                /// Opens the bike editor for this partner and rebuilds the sensor list once
                /// ShowInDialog returns, because the devices or the trainer may have changed in the
                /// editor.
                /// </summary>
                public void ShowTrainerAndSensorsSettings()
                {
                        var view = new BikeEditView();
                        BikeEditViewModel viewModel = (BikeEditViewModel)VTBind.GetBindModel(view);
                        viewModel.WithUser(_user);

                        view.ShowInDialog();

                        ReloadSensors();
                }

                /// <summary>
                /// Example: with screens A, B and C and A already selected, B is chosen; with all
                /// three selected, ScreenInfo.Selected is used. An empty screen list leaves Screen
                /// null.
                /// </summary>
                private void PreselectScreen(IList<ScreenInfo> selectedScreens)
                {
                        if (_screens.Count <= 0)
                                return;



                        Screen = _screens.FirstOrDefault(s => !selectedScreens.Contains(s)); // a screen que não foi selecionada.

                        if (Screen == null) // não encontrou.
                                Screen = ScreenInfo.Selected;

                }

                /// <summary>
                /// Both branches end with a sensor list, because the settings path calls
                /// ReloadSensors after its dialog closes. A missing bike or trainer sends the user
                /// to settings first.
                /// </summary>
                protected override void DoLoad()
                {
                        _user.SetDeviceManagerEnable(true);

                        ReloadDeviceManager(User.DeviceManager);

                        if (_user.Bike==null || _deviceManager.Trainer == null)
                        {
                                ShowTrainerAndSensorsSettings();
                        }
                        else
                        {
                                ReloadSensors();
                        }
                }

                /// <summary>
                /// Reverses DoLoad: the handler is detached before the device manager is disabled.
                /// </summary>
                protected override void DoUnload()
                {
                        ReloadDeviceManager(null);
                        _user.SetDeviceManagerEnable(false);
                }

                /// <summary>
                /// Detaching from the old manager first leaves at most one subscription; passing
                /// null only detaches.
                /// </summary>
                void ReloadDeviceManager(dravivioDeviceMainManager dm)
                {
                        if (_deviceManager != null)
                                _deviceManager.DeviceConnectionStatusChanged-=DeviceManager_DevicesChanged;

                        _deviceManager = dm;

                        if (_deviceManager != null)
                                _deviceManager.DeviceConnectionStatusChanged += DeviceManager_DevicesChanged;
                }

                /// <summary>
                /// Updates the matching entry's Value in place instead of rebuilding the list.
                /// Events for devices absent from the current list, or arriving before any list
                /// exists, are ignored.
                /// </summary>
                void DeviceManager_DevicesChanged(dravivioDevice dev)
                {
                        if (_sensorValues == null || _sensorValues.Count <= 0)
                                return;

                        var kv = _sensorValues.FirstOrDefault(kv1 => kv1.Key == dev);
                        if (kv == null)
                                return;

                        kv.Value = dev.ConnectionStatus == dravivioDeviceConnectionStatus.Connected;
                }

                /// <summary>
                /// Ordering by the boolean puts false first, so the trainer's resistance controller
                /// device sorts last and the rest are ordered by name. Example: Power, Cadence and
                /// trainer device T give Cadence, Power, T. Assigning a new list raises the
                /// SensorValues change.
                /// </summary>
                void ReloadSensors()
                {
                        var allDevs = _deviceManager.Devices;
                        var trainerDevice = _deviceManager.Trainer?.ResistanceControllerDevice;

                        SensorValues = allDevs
                                .OrderBy(d=>d == trainerDevice)
                                .ThenBy(d=>d.Name)
                                .Select(d => new KeyValueNotify<bool>(d, d.ConnectionStatus == dravivioDeviceConnectionStatus.Connected)).ToList();
                }
        }
}
