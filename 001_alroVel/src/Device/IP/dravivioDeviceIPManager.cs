/*
 * Creates, tracks and discovers IP devices. CreateDevice picks the concrete class from the info's
 * DeviceType and adds it to the shared list under its lock, and DestroyDevice disposes a listed
 * device and removes it. A scan for the CYCLUS2_GENERAL class starts a task only when no device
 * exists yet. The task reports one info built from the backend config as discovered, then raises
 * the finished event. ScanInProgress holds true from the task's creation until the task clears its
 * own reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using alroVel.Device.Trainer;
using System.Reflection;

namespace alroVel.Device.IP
{
    public class dravivioDeviceIPManager : dravivioDeviceManager
    {
        private static readonly log4net.ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());

        /// <summary>
        /// Written from the scan task's thread and read by callers, so it is volatile.
        /// </summary>
        volatile private Task taskScanDevices;

        public override bool ScanInProgress
        {
            get
            {
                return taskScanDevices != null;
            }
        }

        /// <summary>
        /// Returns null for info that is not IP info, for a device already created, and for a
        /// DeviceType with no case. Info of the Cyclus2 type must be the matching derived info
        /// class, or the cast throws.
        /// </summary>
        public override dravivioDevice CreateDevice(dravivioDeviceInfo DeviceInfo)
        {
            dravivioDeviceIPInfo gaIn = DeviceInfo as dravivioDeviceIPInfo;
            if (gaIn == null)
            {
                return null;
            }
            if (IsDeviceCreated(DeviceInfo))
                return null;
            dravivioDeviceIP dev = null;

            switch (gaIn.DeviceType)
            {
                case dravivioDeviceIPType.Cyclus2:
                    dev = new Cyclus2.dravivioDeviceCyclus2((Cyclus2.dravivioDeviceInfoCyclus2)gaIn);
                    break;
            }

            if (dev == null)
                return null;
            lock (internalDeviceList)
            {
                internalDeviceList.Add(dev);
            }
            return dev;
        }

        /// <summary>
        /// Dispose only flags the device, so its worker thread closes the connection shortly after
        /// it is removed here.
        /// </summary>
        public override bool DestroyDevice(dravivioDevice dev)
        {
            dravivioDeviceIP dIP = dev as dravivioDeviceIP;
            if (dIP == null)
                return false;
            lock (internalDeviceList)
            {
                if (!internalDeviceList.Contains(dev))
                    return false;
                dIP.Dispose();
                internalDeviceList.Remove(dIP);
                return true;
            }
        }

        /// <summary>
        /// Returns true only when a scan task was started; an existing device, another running scan
        /// or any other trainer class gives false.
        /// </summary>
        public override bool ScanForNewDevices(dravivioTrainerType trainerType)
        {
            if (ScanInProgress)
                return false;

            base.ScanForNewDevices(trainerType);

            if (discoverTrainerType == null)
                return false;

            switch (discoverTrainerType.TrainerClass)
            {
                case var c when c == dravivioTrainerTypeClass.CYCLUS2_GENERAL:
                    if (internalDeviceList.Count == 0)
                    {
                        taskScanDevices = new Task(()=> 
                        {
                            var devInfo = CreateTrainerInfo();
                            AddDiscoveredItem(devInfo, discoverTrainerType);

                            // The reference is cleared before the event is raised, so handlers
                            // already see ScanInProgress as false and may scan again.
                            taskScanDevices = null;

                            CallEvent(_DeviceDiscoverFinished, this);
                        });
                        taskScanDevices.Start();
                        return true;
                    }
                    break;

                default:
                    return false;
            }
            return false;
        }

        /// <summary>
        /// Builds the info from fixed values and the configured address, which is not checked here;
        /// a bad address only makes later connect attempts stop early.
        /// </summary>
        static private Cyclus2.dravivioDeviceInfoCyclus2 CreateTrainerInfo()
        {
            Cyclus2.dravivioDeviceInfoCyclus2 devInfo = new Cyclus2.dravivioDeviceInfoCyclus2();
            devInfo.IPAddress = dravivioApplicationBackendConfig.Cyclus2Address;

            devInfo.IsRemoteControl = true;

            // Set supported attributes
            devInfo.AddSupportedAttributes(new dravivioAttribute[]{dravivioAttribute.Cadence, dravivioAttribute.HeartRate, dravivioAttribute.Power, dravivioAttribute.Speed});

            devInfo.Crank = 0.1725;
            devInfo.RealFrontCount = 53;
            devInfo.RepresentedTrainerInfo = new dravivioTrainerType() { TrainerClass = dravivioTrainerTypeClass.CYCLUS2_GENERAL, Name = "Cyclus2", Brand="Cyclus2", Id=15 };
            devInfo.RealRearCount = 12;

            return devInfo;
        }

    }


}
