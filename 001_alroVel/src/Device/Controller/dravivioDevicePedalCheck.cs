/*
 * Works out which connected devices are the left and right pedals of a power pedal system and
 * forwards their pedal data. CheckDevice is called per device. A mock device that supplies pedal
 * data is registered at once. A BLE device exposing both the sensor location and power feature
 * characteristics gets a sensor location read, and CheckDevice returns false until the reply
 * reaches BleDev_OnBleDataReceived. That handler registers the device as the left or right pedal,
 * then reads the power feature once to set DistributedSystem. Pedal data from registered pedals is
 * cached per device and re-raised through OnAdvanceDataReceived, and InvalidationCheck re-raises a
 * cached packet when it turns invalid.
 */
using System;
using alroVel.Device.PedalData;
using alroVel.Device.Mock;
using alroVel.Device.BLE;
using alroVel.Device.Controller.DeviceInformation;
using System.Collections.Generic;
using alroVel.Collections;

namespace alroVel.Device.Controller
{
    public class dravivioDevicePedalCheck : dravivioEventRaiser, IDisposable
    {
        public delegate void PedalAdvanceDataAction(dravivioDevice device,bool isLeft,dravivioPedalDataPacket packet);

        /// <summary>
        /// Serializes CheckDevice calls. The BLE reply handler does not take this lock.
        /// </summary>
        object _checkDeviceLock = new object();

        public bool DistributedSystem { get; private set; }

        public dravivioDevice FinalDevice { get; private set; }

        public dravivioDevice LeftPedal { get; private set; }

        public dravivioDevice RightPedal { get; private set; }

        public event PedalAdvanceDataAction OnAdvanceDataReceived
        {
            add
            {
                _OnAdvanceDataReceived += value;
            }
            remove
            {
                _OnAdvanceDataReceived -= value;
            }
        } dravivioWeakEvent<PedalAdvanceDataAction> _OnAdvanceDataReceived;

        /// <summary>
        /// Set once the power feature has been read, so later pedals do not request it again.
        /// </summary>
        bool distributedSystemCheched;
        /// <summary>
        /// Devices whose check is finished; CheckDevice returns true for them without further work.
        /// </summary>
        HashSet<BleDeviceBase> checkedBleDevices = new HashSet<BleDeviceBase>();
        /// <summary>
        /// Devices already subscribed to BleDataReceived, so repeated CheckDevice calls do not add
        /// the handler twice.
        /// </summary>
        HashSet<BleDeviceBase> checkingBleDevices = new HashSet<BleDeviceBase>();

        /// <summary>
        /// Returns true when the device needs no further checking, and false while the sensor
        /// location reply for a BLE device is still outstanding.
        /// </summary>
        public bool CheckDevice(dravivioDevice dev)
        {
            lock (_checkDeviceLock)
            {
                dravivioDeviceMock mock;
                if ((mock = dev as dravivioDeviceMock) != null
                    && mock.PedalDataProvider != null
                    && mock.PedalDataProvider.SupportPedalData)
                {
                    //The client device supports pedal data, so the entire pedal system should support this, 
                    //we directly use this to check teh system
                    DistributedSystem = true;

                    // The mock is already registered as one of the pedals.
                    if (LeftPedal == mock || RightPedal == mock)
                        return true;

                    // Both slots are taken, so the extra mock is accepted without being
                    // registered.
                    if (LeftPedal != null && RightPedal != null)
                        return true;

                    // The left slot is filled first: the first qualifying mock becomes the left
                    // pedal and the second becomes the right.
                    RegisterPedal(dev, (LeftPedal == null));
                    return true;
                }

                BleDeviceBase bleDev;
                // Devices that are neither qualifying mocks nor BLE devices pass without a pedal
                // role.
                if ((bleDev = dev as BleDeviceBase) == null)
                    return true;

                if (checkedBleDevices.Contains(bleDev))
                    return true;

                // A device missing either characteristic cannot be a pedal here and is marked
                // checked at once.
                if (!bleDev.SupportCharacterictic(BleApi.GUID_CHAR_SENSOR_LOCATION)
                    || !bleDev.SupportCharacterictic(BleApi.GUID_CHAR_POWERFEATURE))
                {
                    checkedBleDevices.Add(bleDev);
                    return true;
                }

                if(!checkingBleDevices.Contains(bleDev))
                {
                    checkingBleDevices.Add(bleDev);
                    bleDev.BleDataReceived += BleDev_OnBleDataReceived;
                }
                    

                // The read is reissued on every call until the reply arrives and the device moves
                // to checkedBleDevices.
                bleDev.ReadCharacteristicData(BleApi.GUID_CHAR_SENSOR_LOCATION);


                return false;
            }
            
        }

        /// <summary>
        /// Null pedal slots are skipped.
        /// </summary>
        public void InvalidationCheck()
        {
            InvalidationCheckAdvancedPedal(LeftPedal);
            InvalidationCheckAdvancedPedal(RightPedal);
        }

        /// <summary>
        /// FinalDevice takes LeftPedal only while it is still null. If the right pedal registers
        /// first, LeftPedal is still null, so FinalDevice stays null until the left pedal arrives.
        /// </summary>
        void RegisterPedal(dravivioDevice device,bool left)
        {
            if (left)
                LeftPedal = device;
            else
                RightPedal = device;

            if (FinalDevice == null)
                FinalDevice = LeftPedal;

            IPedalDataProvider provider;
            if((provider = device.PedalDataProvider)!=null && provider.SupportPedalData)
            {
                provider.PedalDataReceived += Pedal_PedalDataReceived;
            }
        }

        /// <summary>
        /// Last packet per pedal. Both the data handler and InvalidationCheckAdvancedPedal lock on
        /// the dictionary itself.
        /// </summary>
        Dictionary<dravivioDevice, dravivioPedalDataPacket> lastPedalDataValues = new Dictionary<dravivioDevice, dravivioPedalDataPacket>();

        /// <summary>
        /// A cached packet is re-raised only when CheckNewInvalid returns true for that device and
        /// the packet's IsValid.
        /// </summary>
        dravivioValidCheckHelper<dravivioDevice> pedalDataValidCheckHelper = new dravivioValidCheckHelper<dravivioDevice>();

        void Pedal_PedalDataReceived(object senderDevice, dravivioPedalDataPacket data)
        {
            dravivioDevice device = (dravivioDevice)senderDevice;

            lock(lastPedalDataValues)
                lastPedalDataValues[device] = data;

            CallAdvanceDataReceived(device, data);
        }

        /// <summary>
        /// The lookup and check run under the lock, but the event is raised after the lock is
        /// released, so handlers do not run while the dictionary is held.
        /// </summary>
        void InvalidationCheckAdvancedPedal(dravivioDevice pedalDevice)
        {
            if (pedalDevice == null)
                return;

            dravivioPedalDataPacket data = null;
            lock(lastPedalDataValues)
            {
                lastPedalDataValues.TryGetValue(pedalDevice, out data);
                if (data == null)
                    return;

                if (!pedalDataValidCheckHelper.CheckNewInvalid(pedalDevice, data.IsValid))
                    return;
            }

            CallAdvanceDataReceived(pedalDevice, data);
        }

        void CallAdvanceDataReceived(dravivioDevice pedalDevice, dravivioPedalDataPacket data)
        {
            // isLeft is decided at raise time by comparing the device with LeftPedal.
            CallEvent(_OnAdvanceDataReceived, pedalDevice, LeftPedal == pedalDevice, data);
        }

        /// <summary>
        /// Serves two phases. Devices already checked are pedals waiting for the power feature
        /// reply. Unchecked devices are waiting for their sensor location.
        /// </summary>
        private void BleDev_OnBleDataReceived(BleDeviceBase device, Guid characteristic, byte[] data)
        {
            if(checkedBleDevices.Contains(device))
            {
                if (characteristic == BleApi.GUID_CHAR_POWERFEATURE)
                {
                    // DistributedSystem comes from the bit with value 32 in the third byte of the
                    // power feature data.
                    DistributedSystem = (data[2] & 32) > 0;
                    distributedSystemCheched = true;

                    // Only one power feature reply is needed, so the handler detaches from this
                    // device.
                    device.BleDataReceived -= BleDev_OnBleDataReceived;

                    return;
                }

                // Any other notification from a registered pedal repeats the power feature read
                // while it has not yet succeeded.
                if(LeftPedal == device || RightPedal == device)
                {
                    if(!distributedSystemCheched)
                        device.ReadCharacteristicData(BleApi.GUID_CHAR_POWERFEATURE);
                }

                return;
            }

            // Another characteristic arrived before the sensor location, so the read is repeated.
            if(characteristic!=BleApi.GUID_CHAR_SENSOR_LOCATION)
            {
                device.ReadCharacteristicData(BleApi.GUID_CHAR_SENSOR_LOCATION);

                return;
            }

            //Wrong data
            if (data == null || data.Length != 1)
                return;

            // The handler detaches before registering and re-attaches below only if the power
            // feature is still needed.
            device.BleDataReceived -= BleDev_OnBleDataReceived;
            // The single byte is read as a sensor location. Any location other than left or right
            // pedal registers nothing, but the device is still marked checked.
            dravivioDevInfoSensorLocation.SensorLocationType type = (dravivioDevInfoSensorLocation.SensorLocationType)data[0];
            if (type == dravivioDevInfoSensorLocation.SensorLocationType.LeftPedal)
                RegisterPedal(device, true);
            else if (type == dravivioDevInfoSensorLocation.SensorLocationType.RightPedal)
                RegisterPedal(device, false);

            // Because the device is added to checkedBleDevices below, its power feature reply will
            // be handled by the first branch of this method.
            if((LeftPedal == device || RightPedal == device) 
                && !distributedSystemCheched)
            {
                device.ReadCharacteristicData(BleApi.GUID_CHAR_POWERFEATURE);
                device.BleDataReceived += BleDev_OnBleDataReceived;
            }

            checkedBleDevices.Add(device);
        }

        /// <summary>
        /// Removes both the pedal data and the BLE handlers; a null device is ignored.
        /// </summary>
        void UnregisterDevice(dravivioDevice device)
        {
            if(device!=null)
            {
                IPedalDataProvider provider;
                if ((provider = device.PedalDataProvider) != null && provider.SupportPedalData)
                {
                    provider.PedalDataReceived -= Pedal_PedalDataReceived;
                }

                BleDeviceBase bleDev;
                if((bleDev = device as BleDeviceBase)!=null)
                {
                    bleDev.BleDataReceived -= BleDev_OnBleDataReceived;
                }
            }
        }

        /// <summary>
        /// Detaches from the left and right pedals only.
        /// </summary>
        public void Dispose()
        {
            UnregisterDevice(LeftPedal);
            UnregisterDevice(RightPedal);
        }
    }
}
