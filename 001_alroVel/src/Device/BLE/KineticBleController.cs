/*
 * Base controller for Kinetic trainers. It launches the Kinetic SDK once before any instance is
 * used, keeps the device system ID that subclasses need to decode notifications, and adds
 * roll-down calibration commands to the supported list. The system ID is read on a notification
 * while still missing and replaced whenever its own characteristic notifies. Subclasses fill
 * rollDownTime, and StartCommand returns it.
 */
using Kinetic;
using System;
using System.Collections.Generic;
using System.Linq;
using alroVel.Device.Command;

namespace alroVel.Device.BLE
{
    public class KineticBleController : BleDeviceController
    {
        protected byte[] systemID;


        /// <summary>
        /// Lazy uses its default thread-safe mode, so InitKineticSdk runs once per process on the
        /// first construction, even when constructors run concurrently.
        /// </summary>
        private static readonly Lazy<object> kineticSdkInitilized =
           new Lazy<object>(InitKineticSdk);


        /// <summary>
        /// Given in km/h; the subclass divides by 3.6 to get m/s.
        /// </summary>
        protected const float KINETIC_CALIBRATION_REQUIRED_SPEED_KPH = 32.2f;

        protected float rollDownTime;

        public KineticBleController(BleDeviceBase device) : base(device)
        {
            // Reading Value forces the one-time SDK launch.
            var _ = kineticSdkInitilized.Value;
        }

        public override void ReceiveData(Guid characteristic, byte[] data)
        {
            base.ReceiveData(characteristic, data);

            // Until the ID is known, each notification tries a read.
            if (systemID == null)
            {
                systemID = WaitForCharacteristicData(BleApi.GUID_CHAR_MODEL_SYSTEMID);
            }

            if (characteristic == BleApi.GUID_CHAR_MODEL_SYSTEMID)
            {
                systemID = data;
            }

        }

        override public dravivioDeviceCommandType[] GetSupportedCommands()
        {
            var cmds = new List<dravivioDeviceCommandType>();
            cmds.AddRange(base.GetSupportedCommands());
            cmds.Add(dravivioDeviceCommandType.StartRollDownCalibration);
            cmds.Add(dravivioDeviceCommandType.StopRollDownCalibration);
            cmds.Add(dravivioDeviceCommandType.GetRollDownCalibrationTimeToFinish);
            cmds.Add(dravivioDeviceCommandType.GetRollDownCalibrationStatus);
            cmds.Add(dravivioDeviceCommandType.GetRollDownCalibrationRequiredSpeed);
            cmds.Add(dravivioDeviceCommandType.GetRollDownCalibrationSpeed);
            cmds.Add(dravivioDeviceCommandType.GetRollDownCalibrationRequiredTime);
            cmds.Add(dravivioDeviceCommandType.GetRollDownCalibrationFailInstruction);
            cmds.Add(dravivioDeviceCommandType.GetRollDownCalibrationType);
            cmds.Add(dravivioDeviceCommandType.GetRollDownCalibrationRollDownTime);

            return cmds.ToArray();
        }

        public override bool StartCommand(dravivioDeviceCommand cmd)
        {
            if (!base.StartCommand(cmd))
            {
                return false;
            }
            switch (cmd.CommandType)
            {
                case dravivioDeviceCommandType.GetRollDownCalibrationTimeToFinish:
                    // Not Used on windows
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<float>(true, 5f));

                    break;
                case dravivioDeviceCommandType.GetRollDownCalibrationRollDownTime:
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<float>(true, rollDownTime));
                    break;
            }

            return true;
        }



        /// <summary>
        /// Returns null because only the launch side effect matters to the Lazy.
        /// </summary>
        private static object InitKineticSdk()
        {
            KineticSDK.launch("YOUR_KINETIC_SDK_KEY");

            return null;
        }

    }

}
