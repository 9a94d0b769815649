/*
 * Turns Kinetic inRide power notifications into power, speed and cadence readings, and runs the
 * trainer's roll-down calibration through device commands. ReceiveData decodes each
 * power-characteristic packet with the system ID, records the readings and caches the sensor
 * state, calibration result and last spindown time. StartCommand answers calibration queries from
 * that cache and writes start or stop commands to the control point. Command answers therefore
 * reflect the most recent power packet decoded.
 */
using System;
using alroVel.Device.Command;
using alroVel.Device.Controller;

namespace alroVel.Device.BLE
{
    public class KineticInRidBleController : KineticBleController
    {
        /// <summary>
        /// Sensor state and calibration result from the most recent decoded power packet.
        /// StartCommand reads them to pick the calibration status, to decide whether start or stop
        /// is allowed, and to choose the failure hint.
        /// </summary>
        Kinetic.InRide.SensorState state;
        Kinetic.InRide.SensorCalibrationResult calibrationResult;
        bool proFly;

        public override void ReceiveData(Guid characteristic, byte[] data)
        {
            base.ReceiveData(characteristic, data);
            // Without a system ID the power packet cannot be decoded, so the notification gets no
            // handling beyond what the base class does with it.
            if(this.systemID==null)
                return;
            if(characteristic==BleApi.GUID_CHAR_KINETIC_PowerUuid)
            {
				var powerData = Kinetic.InRide.ProcessPowerData(data, this.systemID);
                // Speed arrives in km/h and is recorded in m/s by dividing by 3.6, so 36 km/h
                // becomes 10 m/s. Cadence is widened to double.
                RecordData(new dravivioAttributeValue[] {
                        new dravivioAttributeValue(dravivioAttribute.Power,powerData.power), 
                        new dravivioAttributeValue(dravivioAttribute.Speed,powerData.speedKPH/3.6f),new dravivioAttributeValue(dravivioAttribute.Cadence, (double)powerData.cadenceRPM) }, ReaderSource.KineticInRide);

				proFly = powerData.proFlywheel;
				state = powerData.state;
                // rollDownTime is a base-class field and takes the last spindown result time as a
                // float.
                this.rollDownTime = (float)powerData.lastSpindownResultTime;
				calibrationResult = powerData.calibrationResult;

                if (log.IsDebugEnabled) log.Debug($"state={state} calibration={calibrationResult}");
			}
		}

        public KineticInRidBleController(BleDeviceBase device) : base(device)
        {
        }

		public override bool StartCommand(dravivioDeviceCommand cmd)
		{
			// The base class gets first refusal. A false from it is passed on, and nothing here
			// runs.
			if (!base.StartCommand(cmd)) return false;

			switch (cmd.CommandType)
			{
				case dravivioDeviceCommandType.GetRollDownCalibrationType:
					// The calibration is reported as the HitSpeed kind, with the target speed
					// given by the next case.
					this.FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationType>(true, dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationType.HitSpeed));
					break;
				case dravivioDeviceCommandType.GetRollDownCalibrationRequiredSpeed:
					// 32.2 km/h is converted to m/s, about 8.94 m/s, which is the unit ReceiveData
					// uses when it records the Speed attribute.
					this.FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<float>(true, 32.2f / 3.6f));
					break;
				case dravivioDeviceCommandType.GetRollDownCalibrationStatus:
					// This is the default when the state matches no branch, or when the sensor is
					// Idle with a result outside the listed cases.
					dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus calibStatus = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Not_Calibrated;
					if (state == Kinetic.InRide.SensorState.InitialSpindown)
						calibStatus = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Init;
					else if (state == Kinetic.InRide.SensorState.MeasureSpinDown)
					{
						// Both the spindown measurement state and the Measuring state are reported
						// as the coast phase.
						calibStatus = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Coast;
					}
					else if (state == Kinetic.InRide.SensorState.Measuring)
						calibStatus = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Coast;
					else if (state == Kinetic.InRide.SensorState.Idle)
					{
						// In Idle the stored calibration result decides between success and
						// failure.
						switch (calibrationResult)
						{
							case Kinetic.InRide.SensorCalibrationResult.Succesful:
								calibStatus = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Success;
								break;
							case Kinetic.InRide.SensorCalibrationResult.Failed_Spindown_Too_Short:
							case Kinetic.InRide.SensorCalibrationResult.Failed_Too_Few_Pulses:
							case Kinetic.InRide.SensorCalibrationResult.Failed_Too_Many_Pulses:
							case Kinetic.InRide.SensorCalibrationResult.Failed_Generic:
								calibStatus = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Failed;
								break;
						}
					}

					this.FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus>(true, calibStatus));
					break;
				case dravivioDeviceCommandType.StartRollDownCalibration:
					// Calibration can start only from Idle and with a system ID, because the
					// command data is built from that ID. Otherwise the command fails with a
					// message.
					if (state == Kinetic.InRide.SensorState.Idle && this.systemID != null)
					{
						byte[] buffer = Kinetic.InRide.StartCalibrationCommandData(this.systemID);
						// The command is reported successful right after the write call. The
						// sensor's new state is seen only through later power packets.
						this.Device.WriteCharacteristicData(BleApi.GUID_CHAR_KINETIC_ControlPointUuid, buffer, true, false);
						this.FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
					}
					else
						this.FinishCommandWithFailResult(cmd, "device not ready for calibration");

					break;

				case dravivioDeviceCommandType.StopRollDownCalibration:
	                // Stop mirrors start: it is allowed in any state other than Idle.
	                if (state != Kinetic.InRide.SensorState.Idle && this.systemID != null)
	                {
	                    byte[] buffer = Kinetic.InRide.StopCalibrationCommandData(this.systemID);
	                    this.Device.WriteCharacteristicData(BleApi.GUID_CHAR_KINETIC_ControlPointUuid, buffer, true, false);
	                    this.FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
	                }
	                else
		                this.FinishCommandWithFailResult(cmd, "device not ready for stop calibration");

					break;

				case dravivioDeviceCommandType.GetRollDownCalibrationRequiredTime:
					// A fixed value of 5 is returned as the required time.
					this.FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<float>(true, 5f));
					break;
				case dravivioDeviceCommandType.GetRollDownCalibrationSpeed:
					// Reads the device's current Speed value, the m/s figure recorded by
					// ReceiveData. A missing or invalid value yields 0.
					dravivioDeviceAttributeValue value = this.Device.GetCurrectValueByAttribute(dravivioAttribute.Speed);
					double speed = 0;
					if (value != null)
						if (value.IsValid)
							speed = value.Value;
					this.FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<float>(true, (float)speed));
					break;
				case dravivioDeviceCommandType.GetRollDownCalibrationFailInstruction:
					// Hints are given only while the sensor is Idle. In any other state the
					// command fails.
					if (state == Kinetic.InRide.SensorState.Idle)
					{
						switch (calibrationResult)
						{
							case Kinetic.InRide.SensorCalibrationResult.Failed_Spindown_Too_Short:
								this.FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<string>(true, "Loosen resistatance"));
								break;
							case Kinetic.InRide.SensorCalibrationResult.Failed_Too_Few_Pulses:
								this.FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<string>(true, "Tighten resistatance"));
								break;
							case Kinetic.InRide.SensorCalibrationResult.Failed_Too_Many_Pulses:
								this.FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<string>(true, "In case of ProFlyWheel loosed otherwise tighten resistance"));
								break;
							default:
								// A successful calibration or a generic failure yields an empty
								// hint.
								this.FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<string>(true, ""));
								break;
						}
					}
					else
					{
						this.FinishCommandWithFailResult(cmd, "calibration is not running");
					}
					break;
			}

			// Command types not handled in the switch still return true once the base class has
			// accepted them.
			return true;
		}

    }
}
