/*
 * Runs BLE devices seen through a BlueGiga hardware controller: it listens to the controller's
 * accessibility, discovery and scan-finished events, filters discovered devices by their
 * advertised service GUIDs, builds device objects with a protocol controller picked by trainer
 * class, and calls Connect on each device from a timer-driven loop. ScanForNewDevices sets
 * scanInProgress, disconnects devices and starts the hardware scan. Discoveries then pass through
 * hw_DeviceDiscovered into AddDiscoveredItem, and hw_ScanFinished clears the flag. While the flag
 * is set, ManagerLoop does nothing, so scanning and connecting never overlap. Dispose unhooks the
 * hardware events and drops the timer, after which ScanForNewDevices refuses to start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace alroVel.Device.BlueGiga {
    public class dravivioBlueGigaManager : dravivioDeviceManager {
        /// <summary>
        /// Set once in the constructor and never null afterwards; IsBlueGigaInserted, scanning and
        /// system info all read from it.
        /// </summary>
        private dravivioBlueGigaHWController hw;

        /// <summary>
        /// The accessors forward to _inserted, which hw_AccessibleChanged raises with a null
        /// argument whenever the hardware's accessibility flips.
        /// </summary>
        public event EventHandler<object> BlueGigaInsertedOrEjected {
            add {
                _inserted += value;
            }
            remove {
                _inserted -= value;
            }
        }

        private dravivioWeakEvent<EventHandler<object>> _inserted;
        /// <summary>
        /// Reads hw.IsAccessible live on each get rather than caching it, so it always matches the
        /// controller.
        /// </summary>
        public bool IsBlueGigaInserted {
            get {
                return hw.IsAccessible;
            }
        }

        private dravivioCollectionNotificator<dravivioDeviceBlueGiga> devices = new dravivioCollectionNotificator<dravivioDeviceBlueGiga>();

        public dravivioBlueGigaManager(dravivioBlueGigaHWController hardwareController) {
            // The null check runs before any event subscription, so a missing controller fails
            // here instead of with a NullReferenceException on the next line.
            this.hw = hardwareController ?? throw new ArgumentNullException(nameof(hardwareController));
            hw.ScanFinished += hw_ScanFinished;
            hw.AccessibleChanged += hw_AccessibleChanged;
            hw.DeviceDiscovered += hw_DeviceDiscovered;
            // The timer drives ManagerLoop; the constructor starts it at once, so connect attempts
            // begin without waiting for a scan.
            this.tmrLoop = new Threading.OneTickTimer(ManagerLoop, 1000);
            this.tmrLoop.Start(0);
        }

        public void CheckHwOneTime() {
            hw.CheckHwOneTime();
        }

        public void CheckHwEnabled(bool enable) {
            hw.CheckHwEnable(enable);
        }


        /// <summary>
        /// Raises both the insert/eject event and a property change, so plain subscribers and bound
        /// views each learn that IsBlueGigaInserted changed.
        /// </summary>
        private void hw_AccessibleChanged(bool value) {
            this.CallEvent(_inserted, this, null);
            this.OnPropertyChanged(() => IsBlueGigaInserted);
        }

        Threading.OneTickTimer tmrLoop;

        /// <summary>
        /// Returns early during a scan, because ScanForNewDevices disconnects every device first
        /// and reconnecting them here would undo that. The cast holds because CreateDevice adds
        /// only dravivioDeviceBlueGiga instances to the device list.
        /// </summary>
        void ManagerLoop(object state) {
            if (scanInProgress) {
                return;
            }

            foreach (var d in GetDevices()) {
                ((dravivioDeviceBlueGiga)d).Connect();
            }
           
        }

        /// <summary>
        /// Under the list lock, a device this manager does not hold returns false untouched. The
        /// passkey handler is removed before Destroy, so a destroyed device can no longer publish
        /// pairing messages through this manager.
        /// </summary>
        public override bool DestroyDevice(dravivioDevice dev) {
            lock (internalDeviceList) {
                if (!internalDeviceList.Contains(dev)) {
                    return false;
                }

                dravivioDeviceBlueGiga d = (dravivioDeviceBlueGiga)dev;
                d.PairingPasskeyRequest -= BleDevice_PairingPasskeyRequest;
                d.Destroy();

                internalDeviceList.Remove(dev);
                return true;
            }
        }
        /// <summary>
        /// Returns null, with no device added, for non-BlueGiga info, for info already created, or
        /// for an unhandled trainer class. Otherwise it attaches the controller, stores the device,
        /// hooks pairing and raises DeviceAdded in that order.
        /// </summary>
        public override dravivioDevice CreateDevice(dravivioDeviceInfo DeviceInfo) {
            //when new discovered trainers released to the ui thread - there might be met double creations - in these cases we will omit such creations

            dravivioDeviceInfoBlueGiga deviceInfo = DeviceInfo as dravivioDeviceInfoBlueGiga;
            if (deviceInfo == null) {
                return null;
            }

            if (IsDeviceCreated(DeviceInfo)) {
                return null;
            }



            dravivioDeviceBlueGiga device = new dravivioDeviceBlueGiga(deviceInfo);
            BLE.BleDeviceController ctrl = null;
            // Without trainer info, only remote controls get a dedicated controller; any other
            // device keeps ctrl null and gets the generic controller below.
            if (deviceInfo.RepresentedTrainerInfo == null) {
                if (deviceInfo.IsRemoteControl) {
                    ctrl = new BLE.RemoteControBleController(device);
                }
            } else if (deviceInfo.RepresentedTrainerInfo.TrainerClass == Trainer.dravivioTrainerTypeClass.BKOOL_SMART) {
                ctrl = new BLE.BkoolBleController(device);
            } else if (deviceInfo.RepresentedTrainerInfo.TrainerClass == Trainer.dravivioTrainerTypeClass.JETBLACK_SMART) {
                ctrl = new BLE.JetBlackBleController(device);
            } else if (deviceInfo.RepresentedTrainerInfo.TrainerClass == Trainer.dravivioTrainerTypeClass.ELITE_POWER1 || deviceInfo.RepresentedTrainerInfo.TrainerClass == Trainer.dravivioTrainerTypeClass.ELITE_SMART1) {
                // Services.Contains needs an exact GUID match here, unlike the short-ID matching
                // in CheckScanFilter. An Elite trainer advertising FTMS gets the FTMS controller,
                // and the rest get the Elite-specific one.
                if (deviceInfo.Services.Contains(BLE.BleApi.GUID_FTMS)) {
                    ctrl = new BLE.FtmsBleController(device);
                } else {
                    ctrl = new BLE.EliteBleController(device, deviceInfo.RepresentedTrainerInfo);
                }
            } else if (deviceInfo.RepresentedTrainerInfo.TrainerClass == Trainer.dravivioTrainerTypeClass.TALRODOR_POWERBEAM || deviceInfo.RepresentedTrainerInfo.TrainerClass == Trainer.dravivioTrainerTypeClass.TALRODOR_HAMMERMAGNUS) {
                ctrl = new BLE.PowerBeamBleController(device);
            } else if (deviceInfo.RepresentedTrainerInfo.TrainerClass == Trainer.dravivioTrainerTypeClass.SRM_TRAINER) {
                ctrl = new BLE.SrmBleController(device);
            } else if (deviceInfo.RepresentedTrainerInfo.TrainerClass == Trainer.dravivioTrainerTypeClass.TALRODOR_PHANTOM5) {
                ctrl = new BLE.IC400BleController(device);
            } else if (deviceInfo.RepresentedTrainerInfo.TrainerClass == Trainer.dravivioTrainerTypeClass.WAHOO_SMART1) {
                ctrl = new BLE.KickrBleController(device);
            } else if (deviceInfo.RepresentedTrainerInfo.TrainerClass == Trainer.dravivioTrainerTypeClass.TACX_SMART1) {
                ctrl = new BLE.TacxBleController(device);
            } else if (deviceInfo.RepresentedTrainerInfo.TrainerClass == Trainer.dravivioTrainerTypeClass.KINETIC_INRIDE) {
                // A Kinetic unit advertising its own power service uses the dedicated controller;
                // without it, the FTMS controller is used.
                if (deviceInfo.Services.Contains(BLE.BleApi.GUID_KINETIC_IN_RIDE_POWERSERVICE)) {
                    ctrl = new BLE.KineticInRidBleController(device);
                } else {
                    ctrl = new BLE.FtmsBleController(device);
                }
            } else if (deviceInfo.RepresentedTrainerInfo.TrainerClass == Trainer.dravivioTrainerTypeClass.KINETIC_SMART) {
                if (deviceInfo.Services.Contains(BLE.BleApi.GUID_KINETIC_SMART_POWERSERVICE)) {
                    ctrl = new BLE.KineticSmartBleController(device);
                } else {
                    ctrl = new BLE.FtmsBleController(device);
                }
            } else if (deviceInfo.RepresentedTrainerInfo.TrainerClass == Trainer.dravivioTrainerTypeClass.KETTLER_BLE) {
                ctrl = new BLE.KettlerBleController(device);
            } else if (deviceInfo.RepresentedTrainerInfo.TrainerClass == Trainer.dravivioTrainerTypeClass.FTMS_SMART) {
                ctrl = new BLE.FtmsBleController(device);
            } else if (deviceInfo.RepresentedTrainerInfo.TrainerClass == Trainer.dravivioTrainerTypeClass.CLASSIC_GENERAL || deviceInfo.RepresentedTrainerInfo.TrainerClass == Trainer.dravivioTrainerTypeClass.POWERMETER_GENERAL) {
                ctrl = new BLE.BleDeviceController(device);
            } else {
                // An unhandled trainer class is logged and yields null, so the caller gets no
                // device and nothing is added to the list.
                log.Error("NOT IMPLEMENTED DEVICE CLASS FOR BLUEGIGA" + deviceInfo.RepresentedTrainerInfo.TrainerClass.Name);
                return null;
            }


            // Covers the trainer-less, non-remote case left null above.
            if (ctrl == null) {
                ctrl = new BLE.BleDeviceController(device);
            }

            device.Controller = ctrl;
            internalDeviceList.Add(device);
            device.PairingPasskeyRequest += BleDevice_PairingPasskeyRequest;
            this.CallEvent(_DeviceAdded, device);
            return device;
        }

        public override void StopScanningDevices() {
            base.StopScanningDevices();
            hw.StopScan();
        }

        /// <summary>
        /// The null timer marks a disposed manager, so a second Dispose call returns after
        /// base.Dispose without unsubscribing twice.
        /// </summary>
        public override void Dispose() {
            base.Dispose();
            if (tmrLoop == null) {
                return;
            }
            hw.DeviceDiscovered -= hw_DeviceDiscovered;
            hw.ScanFinished -= hw_ScanFinished;
            hw.AccessibleChanged -= hw_AccessibleChanged;
            tmrLoop.Dispose();
            tmrLoop = null;
        }

        public override string GetSystemInfo() {
            return hw.GetSystemInfo();
        }

        /// <summary>
        /// Devices already created are ignored. If a trainer type is being sought and the device
        /// passes its filter, it is added with that type. If it fails the trainer filter, it still
        /// gets a second chance as a plain sensor with a null type.
        /// </summary>
        private void hw_DeviceDiscovered(dravivioDeviceInfoBlueGiga value) {
            if (IsDeviceCreated(value)) {
                return;
            }

            if (discoverTrainerType != null && CheckScanTrainerFilter(value)) {
                AddDiscoveredItem(value, this.discoverTrainerType);
                return;
            }

            if (CheckScanSensorsFilter(value)) {
                AddDiscoveredItem(value, null);
            }
        }

        /// <summary>
        /// Nothing is required, so any device passes unless it advertises the POWERBEAM or KICKER
        /// service.
        /// </summary>
        private bool CheckScanSensorsFilter(dravivioDeviceInfoBlueGiga devInfo) {
            return CheckScanFilter(devInfo, new Guid[] {
            }, new Guid[] {
                BLE.BleApi.GUID_POWERBEAM, BLE.BleApi.GUID_KICKER
            });
        }

        /// <summary>
        /// Each trainer class maps to a required and a banned service list. Classes with two empty
        /// lists (for example KINETIC_INRIDE or BKOOL_SMART) accept every discovered device, and an
        /// unlisted class accepts none.
        /// </summary>
        private bool CheckScanTrainerFilter(dravivioDeviceInfoBlueGiga devInfo) {
            if (discoverTrainerType == null) {
                return false;
            }

            if (discoverTrainerType.TrainerClass == Trainer.dravivioTrainerTypeClass.TALRODOR_PHANTOM5 ||
                discoverTrainerType.TrainerClass == Trainer.dravivioTrainerTypeClass.TALRODOR_POWERBEAM ||
                discoverTrainerType.TrainerClass == Trainer.dravivioTrainerTypeClass.TALRODOR_HAMMERMAGNUS) {
                return CheckScanFilter(devInfo, new Guid[] { BLE.BleApi.GUID_POWER, BLE.BleApi.GUID_POWERBEAM }, new Guid[] { BLE.BleApi.GUID_NORDIC_UART, BLE.BleApi.GUID_KICKER });
            } else if (discoverTrainerType.TrainerClass == Trainer.dravivioTrainerTypeClass.SRM_TRAINER) {
                // The name check ignores case, so "srm" and "SRM" both match; a device with no
                // name is rejected before any service check.
                if (devInfo.Name == null || !devInfo.Name.ToUpper().Contains("SRM")) {
                    return false;
                }

                return CheckScanFilter(devInfo, new Guid[] { }, new Guid[] { BLE.BleApi.GUID_NORDIC_UART, BLE.BleApi.GUID_KICKER });
            } else if (discoverTrainerType.TrainerClass == Trainer.dravivioTrainerTypeClass.TACX_SMART1) {
                return CheckScanFilter(devInfo, new Guid[] { BLE.BleApi.GUID_POWER }, new Guid[] { BLE.BleApi.GUID_NORDIC_UART, BLE.BleApi.GUID_POWERBEAM, BLE.BleApi.GUID_KICKER });
            } else if (discoverTrainerType.TrainerClass == Trainer.dravivioTrainerTypeClass.WAHOO_SMART1) {
                return CheckScanFilter(devInfo, new Guid[] { BLE.BleApi.GUID_POWER }, new Guid[] { BLE.BleApi.GUID_NORDIC_UART, BLE.BleApi.GUID_POWERBEAM });
            } else if (discoverTrainerType.TrainerClass == Trainer.dravivioTrainerTypeClass.POWERMETER_GENERAL) {
                //stages return null service Guid, here is made exception to discover
                if (devInfo.Name != null && devInfo.Name.ToLower().Contains("stages")) {
                    // This check runs before the service lists, so a matching name is accepted
                    // even with no services.
                    return true;
                }

                return CheckScanFilter(devInfo, new Guid[] {
                },
                    new Guid[]
                    {
                        BLE.BleApi.GUID_POWERBEAM,
                        BLE.BleApi.GUID_KICKER
                    });
            } else if (discoverTrainerType.TrainerClass == Trainer.dravivioTrainerTypeClass.KINETIC_INRIDE) {
                return CheckScanFilter(devInfo, new Guid[] {
                },
                 new Guid[] {
               });
            } else if (discoverTrainerType.TrainerClass == Trainer.dravivioTrainerTypeClass.KETTLER_BLE) {
                return CheckScanFilter(devInfo, new Guid[] { BLE.BleApi.GUID_KETTLER_Service }, new Guid[] {
                });
            } else if (discoverTrainerType.TrainerClass == Trainer.dravivioTrainerTypeClass.KINETIC_SMART) {
                return CheckScanFilter(devInfo, new Guid[] {
                },
                 new Guid[] {
               });
            } else if (discoverTrainerType.TrainerClass == Trainer.dravivioTrainerTypeClass.ELITE_POWER1) {
                return CheckScanFilter(devInfo, new Guid[] {
                }, new Guid[] {
                });
            } else if (discoverTrainerType.TrainerClass == Trainer.dravivioTrainerTypeClass.BKOOL_SMART) {
                return CheckScanFilter(devInfo, new Guid[] {
                }, new Guid[] {
                });
            } else if (discoverTrainerType.TrainerClass == Trainer.dravivioTrainerTypeClass.ELITE_SMART1) {
                return CheckScanFilter(devInfo, new Guid[] {
                    BLE.BleApi.GUID_ELITE_TRAINER
                }, new Guid[] {
                });
            } else if (discoverTrainerType.TrainerClass == Trainer.dravivioTrainerTypeClass.JETBLACK_SMART) {
                return CheckScanFilter(devInfo, new Guid[] {
                },
                 new Guid[] {
                BLE.BleApi.GUID_HEARTRATE, BLE.BleApi.GUID_POWERBEAM, BLE.BleApi.GUID_BKOOL_SERVICE,
                     BLE.BleApi.GUID_KICKER,
                     BLE.BleApi.GUID_TALRODOR_BOOTLOADER
                });
            } else if (discoverTrainerType.TrainerClass == Trainer.dravivioTrainerTypeClass.FTMS_SMART) {
                return CheckScanFilter(devInfo, new Guid[] {
                    BLE.BleApi.GUID_FTMS
                }, new Guid[] {
                });
            } else if (discoverTrainerType.TrainerClass == Trainer.dravivioTrainerTypeClass.CLASSIC_GENERAL) {
                // Returns exactly the filter's result; the if only spells out true or false.
                if (CheckScanFilter(devInfo, new Guid[] {
                },
                 new Guid[] {
                        BLE.BleApi.GUID_POWERBEAM,
                        BLE.BleApi.GUID_KICKER,
                        BLE.BleApi.GUID_NORDIC_UART
                     })) {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Builds a ushort from the first two bytes of Guid.ToByteArray, whose first field is
        /// stored little-endian. For 00001234-…, the bytes start 34 12, giving 0x34*256+0x12 =
        /// 0x3412, the two hex pairs swapped. Matching still works because both sides of every
        /// comparison go through this same method.
        /// </summary>
        public static ushort GetGuidSHortID(Guid g) {
            var array = g.ToByteArray();
            return (ushort)((array[0] * 256) + (array[1]));
        }

        /// <summary>
        /// True when bytes 2–5 of the byte array are all zero, that is, the top half of the first
        /// field and the whole second field. For 00001234-0000-… this holds. The trailing bytes are
        /// not checked.
        /// </summary>
        public static bool IsShortID(Guid g) {
            return g.ToByteArray().Skip(2).Take(4).Max() == 0;
        }

        /// <summary>
        /// True only when every required service is present and no banned service is. With both
        /// lists empty, any device passes. A short-ID GUID matches any advertised service whose
        /// first two bytes agree; any other GUID needs an exact CompareTo match.
        /// </summary>
        private bool CheckScanFilter(dravivioDeviceInfoBlueGiga devInfo, Guid[] requiredServises, Guid[] bannedServices) {
            foreach (Guid s in requiredServises) {

                var arr = s.ToByteArray();

                if (IsShortID(s)) {
                    ushort sID = GetGuidSHortID(s);

                    // Count of zero means no advertised service carries this short ID, so one
                    // required service is missing and the filter fails.
                    if (devInfo.Services.Count(obj => GetGuidSHortID(obj) == sID) == 0) {
                        return false;
                    }
                } else {
                    if (devInfo.Services.Count(obj => obj.CompareTo(s) == 0) == 0) {
                        return false;
                    }
                }
            }

            foreach (var s in bannedServices) {

                var arr = s.ToByteArray();

                if (IsShortID(s)) {
                    ushort sID = GetGuidSHortID(s);

                    // A single advertised service with the banned short ID is enough to reject the
                    // device.
                    if (devInfo.Services.Count(obj => GetGuidSHortID(obj) == sID) > 0) {
                        return false;
                    }
                } else {
                    if (devInfo.Services.Count(obj => obj.CompareTo(s) == 0) > 0) {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Written by scan start and scan finish and read from the timer callback; volatile keeps
        /// each read current without a lock.
        /// </summary>
        private volatile bool scanInProgress = false;

        public override bool ScanInProgress {
            get {
                return scanInProgress;
            }
        }

        /// <summary>
        /// The guard drops a finish notice when no scan of ours is running, so
        /// DeviceDiscoverFinished fires once per started scan.
        /// </summary>
        private void hw_ScanFinished() {
            if (!scanInProgress) {
                return;
            }
            scanInProgress = false;
            this.CallEvent(_DeviceDiscoverFinished, this);
        }

        /// <summary>
        /// Refuses to start while a scan is running or after Dispose, which nulls the timer. The
        /// flag is set before devices are disconnected, so ManagerLoop cannot reconnect them
        /// meanwhile. If BeginScan returns false, the flag drops back and the connect loop resumes.
        /// </summary>
        public override bool ScanForNewDevices(Trainer.dravivioTrainerType trainerType) {
            if (ScanInProgress || tmrLoop == null) {
                return false;
            }

            base.ScanForNewDevices(trainerType);
            scanInProgress = true;

            foreach (dravivioDevice dev in GetDevices()) {
                if (dev.ConnectionStatus != dravivioDeviceConnectionStatus.Disconnected) {
                    dev.Disconnect();
                }
            }

            scanInProgress = hw.BeginScan();

            return scanInProgress;
        }

        private static log4net.ILog log = dravivioLogger.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod());

        /// <summary>
        /// Passkey requests from any created device are republished as an application message that
        /// carries both the device and this manager.
        /// </summary>
        private void BleDevice_PairingPasskeyRequest(BLE.dravivioIBleBondableDevice device) {
            dravivioApplicationBackend.PublishMessageLastInstance(new BLE.dravivioBlePairingPasskeyRequestMessage(device, this));
        }
    }
}
