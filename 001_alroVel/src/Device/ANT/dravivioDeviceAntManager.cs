/*
 * Manages ANT+ devices on sticks from a shared hardware source. A one-second timer loop either
 * times out a running scan or gives each created device channels up to its required count and
 * calls Connect. A scan takes one free channel, reconfigures it as a wildcard receive channel in
 * Rx scan mode with extended messages, and reports each new broadcasting device of a known type
 * until it is stopped or 30 s pass. Device creation picks the class by ANT+ device type, and
 * destruction and disposal hand channels back to the hardware source. Stick insert and eject
 * events are forwarded and refresh the stick count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using alroVel.Device.Trainer;
using alroVel.Threading;
using ANT_Managed_Library;

namespace alroVel.Device.ANT
{
    /// <summary>
    /// The ANT+ devices on the sticks of dravivioDeviceAntHWSource: a scan puts one channel of a stick in scan mode and
    /// lists the ANT+ trainers (fitness equipment) and sensors it hears; a created device gets a free channel of its own.
    /// </summary>
    public class dravivioDeviceAntManager : dravivioDeviceManager
    {
        private static readonly log4net.ILog log = dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());

        /// <summary>
        /// ManagerLoop checks this against scanStart only on its tick, so a scan can run somewhat
        /// past 30 s before it is stopped.
        /// </summary>
        public const int SCAN_DURATION_IN_SEC = 30;

        private readonly dravivioDeviceAntHWSource hw;
        /// <summary>
        /// IDValue strings of devices already reported in the current scan; it is cleared at each
        /// scan start, so a device sending many broadcasts is added once per scan.
        /// </summary>
        private readonly HashSet<string> scanFound = new HashSet<string>();
        /// <summary>
        /// Null after Dispose; ScanForNewDevices then refuses to start, and a second Dispose skips
        /// its cleanup.
        /// </summary>
        private OneTickTimer tmrLoop;
        /// <summary>
        /// The channel in scan mode, or null; ScanInProgress reports whether it is set.
        /// </summary>
        private dravivioDeviceAntHWSource.dravivioAntChannel scanChannel;
        private DateTime scanStart;

        private dravivioWeakEvent<dravivioDeviceManagerAction> _ANTStickInserted;
        public event dravivioDeviceManagerAction ANTStickInserted
        {
            add { _ANTStickInserted += value; }
            remove { _ANTStickInserted -= value; }
        }

        private dravivioWeakEvent<dravivioDeviceManagerAction> _ANTStickRemoved;
        public event dravivioDeviceManagerAction ANTStickRemoved
        {
            add { _ANTStickRemoved += value; }
            remove { _ANTStickRemoved -= value; }
        }

        public dravivioDeviceAntManager()
        {
            hw = dravivioDeviceAntHWSource.MainInstance;
            hw.StickInserted += hw_StickInserted;
            hw.StickEjected += hw_StickEjected;
            hw.ChannelDestroyd += hw_ChannelDestroyd;
            tmrLoop = new OneTickTimer(ManagerLoop, 1000);
            tmrLoop.Start(0);
        }

        public int ANTSticksCount
        {
            get { return hw.SticksCount; }
        }

        public override bool ScanInProgress
        {
            get { return scanChannel != null; }
        }

        public override bool ScanForNewDevices(dravivioTrainerType trainerType)
        {
            // Locking this serializes starting and stopping, so two callers cannot both take a
            // channel for scanning.
            lock (this)
            {
                if (ScanInProgress || tmrLoop == null)
                    return false;
                // The base call is made before a channel is sought, so it takes effect even when
                // the method then returns false.
                base.ScanForNewDevices(trainerType);

                var channel = hw.GetFreeChannel();
                if (channel == null || !hw.AsociateChannel(channel, this))
                    return false;
                hw.PrepareScanningForChannel(channel);
                var ant = channel.Channel;
                // The channel is closed and unassigned before reassignment; these results are
                // ignored, so an already closed channel does not stop the scan.
                ant.closeChannel(200);
                ant.unassignChannel(200);
                // Device number, type and transmission type of 0 form a wildcard ID, so the
                // channel hears any device on the sensor frequency; extended messages append each
                // sender's ID, which the response handler reads.
                if (!ant.assignChannel(ANT_ReferenceLibrary.ChannelType.BASE_Slave_Receive_0x00, dravivioDeviceAntDefine.ANT_NETWORK_ID_ANTSPORT, 200)
                    || !ant.setChannelID(0, false, 0, 0, 200)
                    || !ant.setChannelFreq(dravivioDeviceAntDefine.ANT_FREQENCY_SENSORS, 200)
                    || !channel.HWDevice.enableRxExtendedMessages(true, 200)
                    || !ant.openRxScanMode(200))
                {
                    // Each setup step short-circuits; on any failure the channel is unassigned,
                    // and both the scan preparation and the association are undone, leaving no
                    // scan running.
                    log.Error("ANT+ scan channel setup failed");
                    ant.unassignChannel(200);
                    hw.StopScanning();
                    hw.DeasociateChannel(channel, this);
                    return false;
                }
                scanFound.Clear();
                scanStart = DateTime.Now;
                ant.channelResponse += ScanChannel_channelResponse;
                scanChannel = channel;
                return true;
            }
        }

        public override void StopScanningDevices()
        {
            lock (this)
            {
                // The field is cleared inside the lock before teardown, so a second caller returns
                // at once instead of closing the channel twice.
                var channel = scanChannel;
                if (channel == null)
                    return;
                scanChannel = null;
                channel.Channel.channelResponse -= ScanChannel_channelResponse;
                channel.Channel.closeChannel(200);
                channel.Channel.unassignChannel(200);
                channel.HWDevice.enableRxExtendedMessages(false, 200);
                hw.StopScanning();
                hw.DeasociateChannel(channel, this);
            }
            // Raised outside the lock, and only when a scan was actually running.
            CallEvent(_DeviceDiscoverFinished, this);
        }

        private void ScanChannel_channelResponse(ANT_Response response)
        {
            var msg = response.messageContents;
            // Only broadcast data with the extended flag (bit 7 of byte 9) and at least 14 bytes
            // carries the sender's ID in bytes 10 to 13.
            if (response.responseID != (byte)ANT_ReferenceLibrary.ANTMessageID.BROADCAST_DATA_0x4E || msg.Length < 14 || (msg[9] & 0x80) == 0)
                return;

            // Example: bytes 10 and 11 of 0x34 and 0x12 give DeviceID 0x1234, which is 4660.
            var id = new dravivioDeviceAntID { DeviceID = msg[10] | msg[11] << 8, TypeID = msg[12], TransmissionID = msg[13] };
            var info = new dravivioDeviceAntInfo { DeviceID = id };
            var attributes = GetAttributes(id.TypeID);
            // scanFound.Add runs before IsDeviceCreated, so an already created device is still
            // marked as seen and skipped for the rest of the scan.
            if (attributes == null || !scanFound.Add(id.IDValue) || IsDeviceCreated(info))
                return;

            info.AddSupportedAttributes(attributes);
            // Fitness equipment is listed with the scan's trainer type only when that type is an
            // ANT-controlled trainer; sensors and other trainers are listed with null.
            AddDiscoveredItem(info, id.TypeID == dravivioDeviceAntDefine.ANT_DEVICE_TYPE_FITNESS_EQUIPMENT && IsAntTrainerType(discoverTrainerType) ? discoverTrainerType : null);
        }

        /// <summary>
        /// A trainer type whose trainer controls its resistance over ANT+ (fitness equipment); the others ride on sensors.
        /// </summary>
        private static bool IsAntTrainerType(dravivioTrainerType type)
        {
            // Example: a null type gives false, and so does a class that lists ANT but counts as
            // sensors-based.
            return type != null && type.TrainerClass.Interfaces.Contains(dravivioDeviceConnectionInterface.ANT)
                && !dravivioTrainerTypeClass.IsSensorsBasedTrainerClass(type.TrainerClass);
        }

        /// <summary>
        /// The values a device of the ANT+ device type gives; null for a type no device here reads.
        /// </summary>
        private static dravivioAttribute[] GetAttributes(int deviceType)
        {
            switch (deviceType)
            {
                case dravivioDeviceAntDefine.ANT_DEVICE_TYPE_FITNESS_EQUIPMENT:
                    return new[] { dravivioAttribute.Power, dravivioAttribute.Cadence, dravivioAttribute.Speed, dravivioAttribute.HeartRate };
                case dravivioDeviceAntDefine.ANT_DEVICE_TYPE_POWERMETER:
                    return new[] { dravivioAttribute.Power, dravivioAttribute.Cadence };
                case dravivioDeviceAntDefine.ANT_DEVICE_TYPE_HEARTRATE:
                    return new[] { dravivioAttribute.HeartRate };
                case dravivioDeviceAntDefine.ANT_DEVICE_TYPE_COMBO:
                    return new[] { dravivioAttribute.Speed, dravivioAttribute.Cadence };
                case dravivioDeviceAntDefine.ANT_DEVICE_TYPE_SPEED_ONLY:
                    return new[] { dravivioAttribute.Speed };
                case dravivioDeviceAntDefine.ANT_DEVICE_TYPE_CADENCE_ONLY:
                    return new[] { dravivioAttribute.Cadence };
            }
            return null;
        }

        public override dravivioDevice CreateDevice(dravivioDeviceInfo DeviceInfo)
        {
            var info = DeviceInfo as dravivioDeviceAntInfo;
            // A non-ANT info, an already created device or an unknown type returns null.
            if (info == null || IsDeviceCreated(info))
                return null;

            dravivioDeviceAnt dev;
            // Combo, speed-only and cadence-only sensors share one class, which chooses its page
            // layout and period by this same type.
            switch (((dravivioDeviceAntID)info.DeviceID).TypeID)
            {
                case dravivioDeviceAntDefine.ANT_DEVICE_TYPE_FITNESS_EQUIPMENT:
                    dev = new dravivioDeviceAntFitnessEquipment(info);
                    break;
                case dravivioDeviceAntDefine.ANT_DEVICE_TYPE_POWERMETER:
                    dev = new dravivioDeviceAntPower(info);
                    break;
                case dravivioDeviceAntDefine.ANT_DEVICE_TYPE_HEARTRATE:
                    dev = new dravivioDeviceAntHeartRate(info);
                    break;
                case dravivioDeviceAntDefine.ANT_DEVICE_TYPE_COMBO:
                case dravivioDeviceAntDefine.ANT_DEVICE_TYPE_SPEED_ONLY:
                case dravivioDeviceAntDefine.ANT_DEVICE_TYPE_CADENCE_ONLY:
                    dev = new dravivioDeviceAntSpeedCadence(info);
                    break;
                default:
                    return null;
            }
            // No channel is allocated here; ManagerLoop gives the device channels and connects it
            // on a later tick.
            lock (internalDeviceList)
            {
                internalDeviceList.Add(dev);
            }
            return dev;
        }

        public override bool DestroyDevice(dravivioDevice dev)
        {
            lock (internalDeviceList)
            {
                // An unknown device returns false and no channel is touched.
                if (!internalDeviceList.Contains(dev))
                    return false;
                ReleaseChannels((dravivioDeviceAnt)dev);
                internalDeviceList.Remove(dev);
                return true;
            }
        }

        private void ReleaseChannels(dravivioDeviceAnt dev)
        {
            foreach (var channel in dev.AllocatedChannels)
            {
                dev.DeallocChannel(channel);
                // Each channel is taken from the device first and then dissociated from this
                // manager.
                hw.DeasociateChannel(channel, this);
            }
        }

        /// <summary>
        /// Ends a scan that lasts too long; gives the devices free channels and keeps them connected.
        /// </summary>
        private void ManagerLoop(object state)
        {
            // While a scan runs, no device gets channels or Connect calls.
            if (ScanInProgress)
            {
                double scanTime = DateTime.Now.Subtract(scanStart).TotalSeconds;
                // A negative elapsed time, as when the clock is set back, also ends the scan.
                if (scanTime < 0 || scanTime > SCAN_DURATION_IN_SEC)
                    StopScanningDevices();
                return;
            }

            foreach (dravivioDeviceAnt dev in GetDevices())
            {
                // Example: a device needing one channel with none allocated takes one free
                // channel; if none is free or association fails, it keeps what it has.
                while (dev.AllocatedChannels.Length < dev.RequiredChannels)
                {
                    var channel = hw.GetFreeChannel();
                    if (channel == null || !hw.AsociateChannel(channel, this))
                        break;
                    dev.AllocateChannel(channel);
                }
                // Connect is called on every tick for every device, even one with fewer channels
                // than required.
                dev.Connect();
            }
        }

        /// <summary>
        /// The destroyed channel is dropped from each device holding it but is not dissociated from
        /// this manager.
        /// </summary>
        private void hw_ChannelDestroyd(dravivioDeviceAntHWSource.dravivioAntChannel channel)
        {
            foreach (dravivioDeviceAnt dev in GetDevices())
            {
                if (dev.AllocatedChannels.Contains(channel))
                    dev.DeallocChannel(channel);
            }
        }

        private void hw_StickInserted()
        {
            CallEvent(_ANTStickInserted, this);
            OnPropertyChanged(nameof(ANTSticksCount));
        }

        private void hw_StickEjected()
        {
            CallEvent(_ANTStickRemoved, this);
            OnPropertyChanged(nameof(ANTSticksCount));
        }

        public override string GetSystemInfo()
        {
            return hw.GetSystemInfo();
        }

        /// <summary>
        /// StopScanningDevices and base.Dispose run on every call; the rest runs once, because
        /// tmrLoop is null after the first call.
        /// </summary>
        public override void Dispose()
        {
            StopScanningDevices();
            base.Dispose();
            if (tmrLoop == null)
                return;
            tmrLoop.Dispose();
            tmrLoop = null;
            hw.StickInserted -= hw_StickInserted;
            hw.StickEjected -= hw_StickEjected;
            hw.ChannelDestroyd -= hw_ChannelDestroyd;
            foreach (dravivioDeviceAnt dev in GetDevices())
                ReleaseChannels(dev);
        }
    }
}
