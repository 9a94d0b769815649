/*
 * Extends the Talrodor trainer control with a hub-ID handshake, gear-ratio syncing and smoothing
 * of incoming power and cadence. On each send cycle SendData first asks for the hub ID until a
 * reply sets it. It then lets CheckGearSet read or write the gear, and the inherited erg or slope
 * command goes out only when neither step wrote anything. ReceiveData parses the control-point
 * replies into hubID and currentGearSet. RecordData swaps raw power and cadence for smoothed
 * values before passing them up.
 */
using alroVel.Device.Command;
using System;
using System.Collections.Generic;

namespace alroVel.Device.BLE
{
    public class IC400BleController : TalrodorTrainerBleController
    {
        public const int SmoothingPacketsCount = 5;
        public const double SmoothingTimeLimit = 3;

        /// <summary>
        /// Zero means no hub-ID reply has been parsed yet. SendData keeps requesting it while it
        /// stays zero, including when the hub itself reports zero.
        /// </summary>
        int hubID = 0;
        /// <summary>
        /// Power and cadence get separate smoothers so their histories stay apart. Each one is
        /// built with a window of SmoothingPacketsCount packets and a span of SmoothingTimeLimit
        /// seconds.
        /// </summary>
        dravivioDeviceValueSmooting cadSmooter = new dravivioDeviceValueSmooting(SmoothingPacketsCount, TimeSpan.FromSeconds(SmoothingTimeLimit));
        dravivioDeviceValueSmooting pwrSmooter = new dravivioDeviceValueSmooting(SmoothingPacketsCount, TimeSpan.FromSeconds(SmoothingTimeLimit));


        DateTime lastGearRead = DateTime.MinValue;
        DateTime lastGearCheck = DateTime.MinValue;
        /// <summary>
        /// -1 marks the gear as never read, which makes CheckGearSet request it before comparing
        /// anything with Settings.GearRatio.
        /// </summary>
        float currentGearSet = -1;

        public IC400BleController(BleDeviceBase device) : base(device)
        {
        }

        /// <summary>
        /// Returns true when it wrote a gear request or update, so the caller skips the resistance
        /// write that cycle. It runs at most once every 2 s, though a negative interval after a
        /// clock change also passes. It re-reads the gear when none was read yet, or when the last
        /// read is over 30 s old or in the future. Otherwise it writes Settings.GearRatio when that
        /// differs from the read value by more than 0.1, e.g. a read of 2.5 against a setting of
        /// 2.75.
        /// </summary>
        bool CheckGearSet()
        {
            var sec = DateTime.Now.Subtract(lastGearCheck).TotalSeconds;
            if (sec >= 0 && sec < 2) return false;
            lastGearCheck = DateTime.Now;

            if (currentGearSet < 0)
            {
                TrainerGetCurrentGear();
                return true;
            }

            sec = DateTime.Now.Subtract(lastGearRead).TotalSeconds;
            if (sec < 0 || sec > 30)
            {
                TrainerGetCurrentGear();
                return true;
            }

            if (Math.Abs(currentGearSet - Settings.GearRatio) > 0.1)
            {
                TrainerSetCurrentGear();
                return true;
            }
            return false;
        }

        protected void TrainerGetCurrentGear()
        {
            byte[] retArray = new byte[10];
            // Gear read request. ReceiveData treats a reply carrying 0x03, 0x10 at offsets 2 and 3
            // as the current gear value.
            retArray[0] = 0x00 | 0x03;
            retArray[1] = 0x10;
            this.Device.WriteCharacteristicData(BleApi.GUID_CHAR_TALRODOR_CONTROLPOINT, retArray);
        }

        protected void TrainerSetCurrentGear()
        {
            byte[] retArray = new byte[10];
            retArray[0] = 0x00 | 0x02;
            retArray[1] = 0x10;
            // The ratio is sent in hundredths, little-endian over bytes 2 and 3. For example, 2.75
            // gives 275 = 0x0113, sent as 0x13 then 0x01.
            retArray[2] = (byte)((int)(Settings.GearRatio * 100) & 0xFF);
            retArray[3] = (byte)(((int)(Settings.GearRatio * 100) & 0xFF00) / 0x100);
            this.Device.WriteCharacteristicData(BleApi.GUID_CHAR_TALRODOR_CONTROLPOINT, retArray);
        }

        protected void TrainerGetGubID()
        {
            byte[] retArray = new byte[10];
            // 0x06 | 0x01 is 0x07. ReceiveData reads a reply carrying 0x07, 0x10 at offsets 2 and
            // 3 as the hub ID.
            retArray[0] = 0x06 | 0x01;
            retArray[1] = 0x10;
            this.Device.WriteCharacteristicData(BleApi.GUID_CHAR_TALRODOR_CONTROLPOINT, retArray);
        }

        protected override void SendData()
        {
            // The hub-ID and gear steps run under the same instance lock that the base SendData
            // takes. Returning early skips base.SendData, so lastSend is not refreshed and the
            // next notification calls SendData again.
            lock (this)
            {
                if (hubID == 0)
                {
                    TrainerGetGubID();
                    return;
                }

                if (CheckGearSet()) return;
            }
            base.SendData();
        }

        protected override void RecordData(dravivioAttributeValue[] values, ReaderSource source)
        {
            // Builds a new array in the same order instead of editing values in place. Power and
            // cadence are replaced by their smoothed readings, and every other attribute is copied
            // through unchanged.
            dravivioAttributeValue[] avV = new dravivioAttributeValue[values.Length];

            for (int i = 0; i < values.Length; i++)
            {
                dravivioAttributeValue iV = values[i];
                if (iV.Attribute == dravivioAttribute.Power)
                    avV[i] = new dravivioAttributeValue(dravivioAttribute.Power, pwrSmooter.RecordValue(iV.Value));
                else if (iV.Attribute == dravivioAttribute.Cadence)
                    avV[i] = new dravivioAttributeValue(dravivioAttribute.Cadence, cadSmooter.RecordValue(iV.Value));
                else avV[i] = iV;
                
            }
            base.RecordData(avV, source);
        }

        public override void ReceiveData(Guid characteristic, byte[] data)
        {
            // The base call runs first and may call SendData before this reply is parsed, so a new
            // hub ID or gear value only takes effect on a following cycle.
            base.ReceiveData(characteristic, data);

            if (characteristic == BleApi.GUID_CHAR_TALRODOR_CONTROLPOINT)
            {
                // Replies are matched on bytes 2 and 3 and carry a little-endian value in bytes 4
                // and 5. A notification on this characteristic must therefore be at least six
                // bytes long.
                if (data[2] == (byte)0x07 && data[3] == (byte)0x10)
                {
                    this.hubID = data[4] + data[5] * 256;
                }
                else if (data[2] == (byte)0x02 && data[3] == (byte)0x10)
                {
                    // Gear replies hold hundredths: bytes 0x13, 0x01 give 275 / 100 = 2.75. Both
                    // the set reply and the get reply refresh lastGearRead, which restarts the 30
                    // s re-read timer.
                    this.currentGearSet = (data[4] + data[5] * 256) / 100f;
                    lastGearRead = DateTime.Now;
                }
                else if (data[2] == (byte)0x03 && data[3] == (byte)0x10)
                {
                    this.currentGearSet = (data[4] + data[5] * 256) / 100f;
                    lastGearRead = DateTime.Now;
                }
            }
        }

        public override dravivioDeviceCommandType[] GetSupportedCommands()
        {
            List<dravivioDeviceCommandType> cmdList = new List<dravivioDeviceCommandType>();
            cmdList.AddRange(base.GetSupportedCommands());
            cmdList.Add(dravivioDeviceCommandType.SupportGearing);
            return cmdList.ToArray();
        }

        public override bool StartCommand(dravivioDeviceCommand cmd)
        {
            // Returns false if the base refuses the command. SetPower, SetSlope and the
            // control-type commands are answered by the base, and SupportGearing is answered here
            // with true.
            if (!base.StartCommand(cmd)) return false;
            switch (cmd.CommandType)
            {
                case dravivioDeviceCommandType.SupportGearing:
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<bool>(true, true));
                    break;
            }
            return true;
        }
    }
}
