/*
 * Drives an SRM trainer over BLE. ReceiveData decodes notifications for power, cadence, heart
 * rate, work mode, power meter ID, offset and key presses. Every notification also triggers
 * SendData once more than two seconds have passed since the last send. SendData writes at most one
 * characteristic per call: first it enables auto slope, then auto offset, then it sets the work
 * mode (again each hour), and only after that does it write the target power. StartCommand only
 * stores the target power from SetPower, so it reaches the trainer on a later SendData.
 */
using System;
using System.Collections.Generic;
using alroVel.Device.Command;

namespace alroVel.Device.BLE
{
    public class SrmBleController : BleDeviceController, dravivioIDeviceRemoteControl
    {
        /// <summary>
        /// These flags make SendData issue the auto slope and auto offset writes once each, on its
        /// first two calls.
        /// </summary>
        bool slopeSet = false;
        bool offsetSet = false;

        /// <summary>
        /// Last values read from the offset, power meter ID and work mode characteristics.
        /// </summary>
        int offset = 0;
        ushort powerMeterID = 0;
        byte confirmedMode = 0;

        /// <summary>
        /// The weak event behind OnRemoteControlAction; the public event only adds and removes
        /// handlers on it.
        /// </summary>
        protected dravivioWeakEvent<RemoteControlAction> onRemoteControlAction;
        public event RemoteControlAction OnRemoteControlAction
        {
            add { this.onRemoteControlAction += value; }
            remove { this.onRemoteControlAction -= value; }
        }

        protected DateTime lastSend = DateTime.MinValue;

        /// <summary>
        /// Target power in watts and the last value written. They start out different, so the first
        /// power write sends 25 W.
        /// </summary>
        protected int resistanceWat = 25;
        protected int sendWat = -1;

        public SrmBleController(BleDeviceBase device) : base(device)
        {
        }

        protected virtual void SendData()
        {
            // Stamped before the lock, so ReceiveData's two-second throttle counts from this
            // attempt even when nothing is written.
            lastSend = DateTime.Now;

            lock (this)
            {
                if (!this.slopeSet)
                {
                    this.slopeSet = true;
                    this.Device.WriteCharacteristicData(BleApi.GUID_CHAR_SRM_AUTOSLOPE, new byte[] { 0x01 }, true, false);
                    return;
                }

                if (!this.offsetSet)
                {
                    this.offsetSet = true;
                    this.Device.WriteCharacteristicData(BleApi.GUID_CHAR_SRM_AUTOOFFSET, new byte[] { 0x01 }, true, false);
                    return;
                }

                DateTime now = DateTime.Now;
                var secForMode = now.Subtract(lastModeSet).TotalSeconds;
                // lastModeSet starts at DateTime.MinValue, so the third call always sets the mode.
                // The mode is sent again after an hour, or if the clock moved backwards.
                if (secForMode < 0 || secForMode > 60*60) // more than one hour or negative diff?
                {
                    lastModeSet = DateTime.Now;
                    // set mode to slave/ERGO
                    this.Device.WriteCharacteristicData(BleApi.GUID_CHAR_SRM_WORKMODE, new byte[] { 0x02 }, true, false);
                    return;
                }

                if (this.resistanceWat != this.sendWat)
                {
                    this.sendWat = this.resistanceWat;
                    // The target is offset by 15000 and sent high byte first. For example, 200 W
                    // gives 15200 = 0x3B60, sent as bytes 0x3B then 0x60.
                    var val = this.resistanceWat + 15000;
                    byte[] buffer = new byte[] { (byte)((val & 0xFF00) / 256), (byte)(val & 0x00FF) };
                    this.Device.WriteCharacteristicData(BleApi.GUID_CHAR_SRM_MOTORPOS, buffer, true, false);
                }
            }
        }

        public override dravivioDeviceCommandType[] GetSupportedCommands()
        {
            List<dravivioDeviceCommandType> retVal = new List<dravivioDeviceCommandType>();
            // Adds power control and gearing support to whatever the base controller supports.
            retVal.AddRange(base.GetSupportedCommands());
            retVal.AddRange(new dravivioDeviceCommandType[]
            {
                dravivioDeviceCommandType.SetPower,
                dravivioDeviceCommandType.GetResistanceControlType,
                dravivioDeviceCommandType.SupportGearing
            });

            return retVal.ToArray();
        }

        public override bool StartCommand(dravivioDeviceCommand cmd)
        {
            if (!base.StartCommand(cmd)) return false;

            switch (cmd.CommandType)
            {
                case dravivioDeviceCommandType.SetPower:
                    // A null parameter rejects the command. Otherwise the watts are only stored,
                    // and the write happens in a later SendData.
                    if (cmd.Parameter == null) return false;
                    this.resistanceWat = (int)cmd.Parameter;
                    this.FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                    break;
                case dravivioDeviceCommandType.SetSlope:
                    // Slope control is refused, so the trainer is driven by target power only.
                    return false;
                case dravivioDeviceCommandType.GetResistanceControlType:
                    this.FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<dravivioDeviceTrainerControlMode>(true, dravivioDeviceTrainerControlMode.PowerControl));
                    break;
                case dravivioDeviceCommandType.SetResistanceControlType:
                    if (cmd.Parameter == null) return false;
                    // Succeeds only when power control is requested, since that is the only mode
                    // this controller reports.
                    this.FinishCommandWithResult(cmd, new dravivioDeviceCommandResult((dravivioDeviceTrainerControlMode)cmd.Parameter == dravivioDeviceTrainerControlMode.PowerControl));
                    break;
                case dravivioDeviceCommandType.SupportGearing:
                    this.FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<bool>(true, true));
                    break;
            }
            return true;
        }

        public override void ReceiveData(Guid characteristic,byte[] data)
        {
            base.ReceiveData(characteristic,data);

            if(characteristic==BleApi.GUID_CHAR_SRM_POWER)
            {
                // Two-byte values are big-endian: bytes 0x01 0x2C give 1*256+44 = 300.
                RecordData(new dravivioAttributeValue[] {new dravivioAttributeValue(dravivioAttribute.Power,data[0]*256+data[1])}, ReaderSource.SRM_trainer);
            }
            if (characteristic == BleApi.GUID_CHAR_SRM_CADENCE)
            {
                RecordData(new dravivioAttributeValue[] { new dravivioAttributeValue(dravivioAttribute.Cadence, (double)data[0] * 256 + data[1]) }, ReaderSource.SRM_trainer);
            }
            if(characteristic==BleApi.GUID_CHAR_SRM_HRM)
            {
                RecordData(new dravivioAttributeValue[] { new dravivioAttributeValue(dravivioAttribute.HeartRate, (double)data[0]) }, ReaderSource.SRM_trainer);
            }
            if(characteristic==BleApi.GUID_CHAR_SRM_WORKMODE)
                confirmedMode = data[0];
            if (characteristic == BleApi.GUID_CHAR_SRM_POWERMETERID)
                powerMeterID = (ushort)(data[0] * 256 + data[1]);
            if (characteristic == BleApi.GUID_CHAR_SRM_OFFSET)
                offset = data[0] * 256 + data[1];

            if(characteristic==BleApi.GUID_CHAR_SRM_KEYEVENT)
            {
                if (onRemoteControlAction != null)
                {
                    // Key code 1 is Left and 2 is Right. Other codes raise nothing, and nothing is
                    // raised when there are no subscribers.
                    if (data[0] == 1)
                        onRemoteControlAction.Call(new object[] { this, RemoteControlActionType.Left });
                    else if (data[0] == 2)
                        onRemoteControlAction.Call(new object[] { this, RemoteControlActionType.Right });
                }

            }

            // Incoming data paces the outgoing writes: a send happens when more than two seconds
            // have passed or the clock went backwards.
            var secSinceLastSend = DateTime.Now.Subtract(lastSend).TotalSeconds;
            if (secSinceLastSend > 2 || secSinceLastSend < 0)
                SendData();
        }

        /// <summary>
        /// Time of the last work mode write, checked by SendData.
        /// </summary>
        DateTime lastModeSet = DateTime.MinValue;
    }
}
