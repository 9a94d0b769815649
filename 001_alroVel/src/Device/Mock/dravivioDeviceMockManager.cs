/*
 * Builds mock devices from mock infos and fakes discovery. ScanForNewDevices runs a background
 * task that announces a trainer simulator when a MOCK-class trainer type is being discovered. When
 * the backend config sets MockDeviceAsReal, the task also announces a power sensor, a heart-rate
 * sensor and a remote control, pausing 500 ms after each. The task reference doubles as the
 * in-progress flag. CreateDevice turns each discovered info into a remote-control mock or a sensor
 * mock and adds it to the device list.
 */
using alroVel.Device.Trainer;
using System;
using System.Threading.Tasks;

namespace alroVel.Device.Mock
{
    public class dravivioDeviceMockManager : dravivioDeviceManager
    {
        /// <summary>
        /// Marked volatile so other threads reading ScanInProgress see the null the scan task
        /// writes when it ends.
        /// </summary>
        private volatile Task taskScanDevices;

        public override bool ScanInProgress => this.taskScanDevices != null;

        public override dravivioDevice CreateDevice(dravivioDeviceInfo DeviceInfo)
        {
            // Non-mock infos, and infos already turned into a device, yield null and add nothing.
            if (!(DeviceInfo is dravivioDeviceMockInfo))
            {
                return null;
            }

            if (this.IsDeviceCreated(DeviceInfo))
            {
                return null;
            }

            dravivioDevice dev = null;

            // An info with no represented trainer and no attributes becomes a remote-control mock,
            // as the RemoteControl Simulator below does when RepresentedTrainerInfo is null; any
            // attribute makes it a dravivioDeviceMock.
            if (DeviceInfo.RepresentedTrainerInfo == null && DeviceInfo.SupportedAttributes.Count == 0)
            {
                dev = new dravivioDeviceMockRemoteControl(DeviceInfo);
            }
            else
            {
                dev = new dravivioDeviceMock((dravivioDeviceMockInfo)DeviceInfo);
            }
            // Taking the lock on internalDeviceList keeps concurrent adds to it from overlapping.
            lock (this.internalDeviceList)
            {
                this.internalDeviceList.Add(dev);
            }
            return dev;
        }

        public override bool ScanForNewDevices(dravivioTrainerType trainerType)
        {
            // Only one scan runs at a time; a call made while the task is running returns false.
            if (this.ScanInProgress)
            {
                return false;
            }
            base.ScanForNewDevices(trainerType);
            this.taskScanDevices = new Task(() =>
            {

                if (this.discoverTrainerType != null && this.discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.MOCK)
                {

                    // The trainer reports WinBLE and four attributes, including PowerBalance. It
                    // is announced with the trainer type being discovered, while the other
                    // simulators pass null. The tick count in each ID gives every scan new IDs.
                    dravivioDeviceMockInfo trainerInfo = new dravivioDeviceMockInfo(dravivioDeviceConnectionInterface.WinBLE)
                    {
                        DeviceID = new dravivioDeviceID()
                        {
                            IDValue = $"trdev_{DateTime.Now.Ticks}"
                        },
                        UserDefinedName = "Trainer Simulator"
                    };
                    trainerInfo.AddSupportedAttributes(new dravivioAttribute[] { dravivioAttribute.Power, dravivioAttribute.Cadence, dravivioAttribute.Speed, dravivioAttribute.PowerBalance });
                    this.AddDiscoveredItem(trainerInfo, this.discoverTrainerType);
                    System.Threading.Thread.Sleep(500);
                }

                if (dravivioApplicationBackendConfig.MockDeviceAsReal)
                {

                    dravivioDeviceMockInfo Info = new dravivioDeviceMockInfo()
                    {
                        DeviceID = new dravivioDeviceID()
                        {
                            IDValue = $"dev1_{DateTime.Now.Ticks}"
                        },
                        UserDefinedName = "Power Sensor Simulator",
                    }; ;
                    Info.AddSupportedAttributes(new dravivioAttribute[] { dravivioAttribute.Power, dravivioAttribute.Cadence, dravivioAttribute.Speed });
                    this.AddDiscoveredItem(Info, null);
                    System.Threading.Thread.Sleep(500);

                    Info = new dravivioDeviceMockInfo()
                    {
                        DeviceID = new dravivioDeviceID()
                        {
                            IDValue = $"dev2_{DateTime.Now.Ticks}"
                        },
                        UserDefinedName = "HR Sensor Simulator",
                    }; ;
                    Info.AddSupportedAttribute(dravivioAttribute.HeartRate);
                    this.AddDiscoveredItem(Info, null);
                    System.Threading.Thread.Sleep(500);

                    Info = new dravivioDeviceMockInfo()
                    {
                        DeviceID = new dravivioDeviceID()
                        {
                            IDValue = $"dev3_{DateTime.Now.Ticks}"
                        },
                        UserDefinedName = "RemoteControl Simulator",
                        IsRemoteControl = true
                    }; ;
                    this.AddDiscoveredItem(Info, null);
                    System.Threading.Thread.Sleep(500);
                }

                // The reference is cleared before the event, so ScanInProgress is already false
                // when handlers run.
                this.taskScanDevices = null;
                this.CallEvent(this._DeviceDiscoverFinished, this);
            });
            this.taskScanDevices.Start();
            return true;
        }

        public override bool DestroyDevice(dravivioDevice dev)
        {
            return this.internalDeviceList.Remove(dev);
        }
    }
}
