/*
 * Controls a trainer through a single control-point characteristic, writing either an ERG target
 * in watts or a weight-plus-grade packet depending on the requested mode. StartCommand only stores
 * the target values and the mode. Nothing is written until ReceiveData calls SendData, which
 * happens on a notification arriving more than 2 s after the last send. SendData records the time
 * and writes the packet that matches resistanceMode. It is virtual, so a subclass can send other
 * commands in its place.
 */
using alroVel.Device.Command;
using System;
using System.Collections.Generic;

namespace alroVel.Device.BLE
{
    public class TalrodorTrainerBleController : BleDeviceController
    {
        protected int resistanceWat = 25;
        protected float resistanceSlope = 0;
        protected dravivioDeviceTrainerControlMode resistanceMode = dravivioDeviceTrainerControlMode.PowerControl;
        /// <summary>
        /// MinValue makes the first notification trigger a send. It is set only when SendData runs.
        /// </summary>
        protected DateTime lastSend = DateTime.MinValue;

        public TalrodorTrainerBleController(BleDeviceBase device) : base(device)
        {
        }

        /// <summary>
        /// 10-byte packet: 0x00, 0x10, mode byte 0x01, then the watts little-endian in bytes 3 and
        /// 4. For example, 300 W = 0x012C is sent as 0x2C, 0x01.
        /// </summary>
        protected void TrainerSetErgMode()
        {
            byte[] retArray = new byte[10];
            retArray[0] = 0x00;
            retArray[1] = 0x10;
            retArray[2] = 0x01;
            retArray[3] = (byte)(resistanceWat & 0xFF);
            retArray[4] = (byte)((65280 & resistanceWat) >> 8);
            this.Device.WriteCharacteristicData(BleApi.GUID_CHAR_TALRODOR_CONTROLPOINT, retArray);
        }

        protected void TrainerSetSlopeMode()
        {
            // Weight is sent in hundredths and grade in tenths of a percent, each little-endian.
            // For example, 75 kg gives 7500 as 0x4C, 0x1D in bytes 3-4, and 4.5% gives 45 as 0x2D,
            // 0x00 in bytes 5-6.
            uint u2WeightCode = (uint)(Settings.Weight * 100);
            float f = resistanceSlope;
            // Negative slopes are sent as flat.
            if (f < 0) f = 0;
            float f2GradeCode = (uint)(f * 10f);

            byte[] retArray = new byte[10];
            retArray[0] = 0x00;
            retArray[1] = 0x10;
            retArray[2] = 0x02;
            retArray[4] = (byte)((u2WeightCode & 65280) >> 8);
            retArray[3] = (byte)(u2WeightCode & 0xFF);
            retArray[6] = (byte)((((uint)f2GradeCode) & 65280) >> 8);
            retArray[5] = (byte)(((uint)f2GradeCode) & 0xFF);
            this.Device.WriteCharacteristicData(BleApi.GUID_CHAR_TALRODOR_CONTROLPOINT, retArray);
        }

        protected virtual void SendData()
        {
            lastSend = DateTime.Now;
            // Locks on the instance, the same lock the IC400 override takes around its own writes.
            lock (this)
            {
                if (resistanceMode == dravivioDeviceTrainerControlMode.PowerControl)
                    TrainerSetErgMode();
                else TrainerSetSlopeMode();
            }
        }

        public override dravivioDeviceCommandType[] GetSupportedCommands()
        {
            List<dravivioDeviceCommandType> cmdList = new List<dravivioDeviceCommandType>();
            cmdList.AddRange(base.GetSupportedCommands());
            cmdList.AddRange(new dravivioDeviceCommandType[]{
                dravivioDeviceCommandType.SetPower,
                dravivioDeviceCommandType.SetSlope,
                dravivioDeviceCommandType.GetResistanceControlType,
                dravivioDeviceCommandType.SetResistanceControlType });
            return cmdList.ToArray();
        }

        public override bool StartCommand(dravivioDeviceCommand cmd)
        {
            // With no device attached, the command is refused before the base sees it.
            if (this.Device == null)
                return false;

            if (!base.StartCommand(cmd)) return false;

            switch (cmd.CommandType)
            {
                case dravivioDeviceCommandType.SetPower:
                    // Values are stored without comparison or confirmation. They reach the trainer
                    // on the next SendData, which comes about 2 s later at most while
                    // notifications keep arriving.
                    if (cmd.Parameter == null)
                        return false;
                    int iWO = (int)cmd.Parameter;
                    resistanceWat = iWO;
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                    break;
                case dravivioDeviceCommandType.SetSlope:
                    if (cmd.Parameter == null)
                        return false;
                    float fSlope = (float)cmd.Parameter;
                    resistanceSlope = fSlope;
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                    break;
                case dravivioDeviceCommandType.GetResistanceControlType:
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<dravivioDeviceTrainerControlMode>(true, this.resistanceMode));
                    break;
                case dravivioDeviceCommandType.SetResistanceControlType:
                    if (cmd.Parameter == null)
                        return false;
                    dravivioDeviceTrainerControlMode ctl = (dravivioDeviceTrainerControlMode)cmd.Parameter;
                    resistanceMode = ctl;
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                    break;
            }
            return true;
        }

        public override void ReceiveData(Guid characteristic, byte[] data)
        {
            base.ReceiveData(characteristic, data);
            // Writes are paced by incoming notifications. A send happens only when one arrives
            // more than 2 s after the last send, or when the clock has moved backwards.
            var sec = DateTime.Now.Subtract(lastSend).TotalSeconds;
            if (sec > 2 || sec < 0)
                SendData();
        }
    }
}
