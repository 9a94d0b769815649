/*
 * Ties a trainer type to a device manager and decides how resistance and power are obtained.
 * InitFromManager picks by trainer class: classic trainers get a speed-to-power model, power-meter
 * trainers get nothing extra, and any other class takes the first managed device carrying
 * RepresentedTrainerInfo as the resistance controller. Queries and control calls go to that
 * controller through StartOnDeviceSynchronously with a zero timeout, so they succeed only when the
 * device answers almost at once; with no controller they return false. ControlType and
 * IsReadyForTraining fall back to inspecting the manager's devices when no controller was found.
 */
using alroVel.Device.Command;
using alroVel.Device.Trainer;
using alroVel.Route;
using System;
using System.Linq;

namespace alroVel.Device
{
    public class dravivioDeviceTrainer
    {
        private dravivioDeviceSpeedToPowerModel transformModel;
        private dravivioTrainerType trainerType;
        private bool trnSet;
        private dravivioDeviceManager devManager;

        private dravivioDevice resistanceControllerDevice;
        
        public dravivioDeviceTrainer()
        {
           
        }

        public bool IsConnected { get { return true; } }

        public dravivioDevice ResistanceControllerDevice { get { return resistanceControllerDevice; } }


        /// <summary>
        /// 0 - unknown , 1 true, 2 - false
        /// </summary>
        private int gearSupportStatus = 0;

        /// <summary>
        /// The first read caches its answer, and later reads never ask the device again. Any
        /// failure is cached as unsupported, including a missing controller, no immediate reply or
        /// a result of another type.
        /// </summary>
        public bool SupportGearing
        {
            get {
                if (gearSupportStatus != 0)
                    return gearSupportStatus == 1;
                dravivioDeviceCommand cmd = new dravivioDeviceCommand(dravivioDeviceCommandType.SupportGearing);
                var res = cmd.StartOnDeviceSynchronously(resistanceControllerDevice, TimeSpan.Zero) as dravivioDeviceCommandResult<bool>;
                if (res == null || res.Success == false || res.ReturnedValue == false)
                {
                    gearSupportStatus = 2;
                    return false;
                }
                gearSupportStatus = 1;
                return true;
            }
        }

        /// <summary>
        /// mode is left at PowerControl whenever this returns false, so callers must check the
        /// return value.
        /// </summary>
        public bool GetSelectedResistanceMode(out dravivioDeviceTrainerControlMode mode)
        {
            mode = dravivioDeviceTrainerControlMode.PowerControl;
            var res = dravivioDeviceCommandFactory.GetResistaceControlType().StartOnDeviceSynchronously(resistanceControllerDevice, TimeSpan.Zero) as dravivioDeviceCommandResult<dravivioDeviceTrainerControlMode>;
            if (res == null || res.Success == false)
                return false;
            mode = res.ReturnedValue;
            return true;
        }

        /// <summary>
        /// Runs its checks in order. A found controller is enough on its own. Power-meter trainers
        /// need a Power device, trainer ids in PEDALS_CHECK_TRAINER_IDS need at least two, and
        /// classic trainers with no Power device need a Speed device. For example, a classic
        /// trainer whose only device reports just cadence yields MissingSpeed.
        /// </summary>
        public dravivioDeviceTrainingReadyStatus IsReadyForTraining()
        {
            if (resistanceControllerDevice != null)
            {
                return dravivioDeviceTrainingReadyStatus.OK;
            }
            var devs = devManager.Devices;
            var speedDevs = devs.Where((x) => { return x.DeviceInfo.SupportedAttributes.Contains(dravivioAttribute.Speed); }).ToArray();
            var powerDevs = devs.Where((x) => { return x.DeviceInfo.SupportedAttributes.Contains(dravivioAttribute.Power); }).ToArray();
            if (TrainerType.TrainerClass == dravivioTrainerTypeClass.POWERMETER_GENERAL)
            {
                if (powerDevs.Length == 0)
                    return dravivioDeviceTrainingReadyStatus.MissingPower;
            }
            if (dravivioTrainerType.PEDALS_CHECK_TRAINER_IDS.Contains(TrainerType.Id))
            {
                if (powerDevs.Length < 2)
                {
                    return dravivioDeviceTrainingReadyStatus.MissingSecondPedal;
                }
            }
            if (powerDevs.Length == 0)
            {
                if (TrainerType.TrainerClass == dravivioTrainerTypeClass.CLASSIC_GENERAL && speedDevs.Length == 0)
                    return dravivioDeviceTrainingReadyStatus.MissingSpeed;

            }
            return dravivioDeviceTrainingReadyStatus.OK;
        }

        public bool SetSelectedResistanceMode(dravivioDeviceTrainerControlMode mode) 
        {
            if (resistanceControllerDevice == null)
                return false;
            var res = dravivioDeviceCommandFactory.SetResistaceControlType(mode).StartOnDeviceSynchronously(resistanceControllerDevice, TimeSpan.Zero);
            if (res == null || res.Success == false)
                return false;
            return true;
        }
        
        public bool GetPowerFromSpeed(double spd,out double power)
        {
            power = 0;
            if (transformModel == null)
                return false;
            power = transformModel.GetPowerForSpeed(spd);
            return true;
        }

        /// <summary>
        /// When the controller accepts SetSlope, the slope is sent as is. Otherwise it becomes a
        /// power target from the current speed, the weight in Settings and slope/100, which turns a
        /// percentage into a fraction.
        /// </summary>
        public bool SetSlope(float slope, dravivioDeviceAttributeValue speed, dravivioDeviceAttributeValue cadence)
        {
            if (resistanceControllerDevice == null)
                return false;

            if (SupportSlopeControl)
            {
                var res =  dravivioDeviceCommandFactory.SetSlope(slope).StartOnDeviceSynchronously(resistanceControllerDevice, TimeSpan.Zero);
                if (res == null || res.Success == false)
                    return false;
                return true;
            }

            float speedKMH = 0;

            if (speed != null)
                speedKMH = (float)speed.Value;
            else
            {
                // The cadence argument is not read here: the controller's current cadence reading
                // replaces it, and a missing or invalid reading ends with false.
                cadence = resistanceControllerDevice.GetCurrectValueByAttribute(dravivioAttribute.Cadence);
                if ((cadence == null) || !cadence.IsValid)
                    return false;

                // Revolutions per minute divided by 60 give revolutions per second, then
                // multiplied by circumference and gear ratio from Settings. For example, cadence
                // 90, circumference 2.1 and ratio 2 give 6.3.
                speedKMH = (float)(cadence.Value / 60d * resistanceControllerDevice.Settings.Circumference * resistanceControllerDevice.Settings.GearRatio);
            }

            float power = (float)dravivioRouteMath.GetWattFromSpeed(speedKMH, resistanceControllerDevice.Settings.Weight, slope / 100f);
            
            // A negative power result is clamped to 0, then truncated to int.
            return SetPower((int)(Math.Max(0f,power)));
        }

        /// <summary>
        /// A null controller still gives false, because StartOnDeviceSynchronously returns null for
        /// a null device.
        /// </summary>
        public bool SetPower(int power)
        {
            var res = dravivioDeviceCommandFactory.SetPower(power).StartOnDeviceSynchronously(resistanceControllerDevice, TimeSpan.Zero);
            if (res == null || res.Success == false)
                return false;
            return true;
        }
         
        private bool SupportSlopeControl
        {
            get {
                if (resistanceControllerDevice == null)
                    return false;
                return resistanceControllerDevice.SupportCommandType(dravivioDeviceCommandType.SetSlope);
            }
        }
        /// <summary>
        /// Setting trnSet here makes the TrainerType setter throw from now on. The parameterless
        /// constructor leaves the type settable once, with no manager until InitFromManager runs.
        /// </summary>
        public dravivioDeviceTrainer(dravivioTrainerType trainerType, dravivioDeviceManager devManager)
        {
            this.trainerType = trainerType;
            trnSet = true;
            InitFromManager(devManager);
        }

        /// <summary>
        /// Clears the controller on every call, so running it again after devices change picks a
        /// controller afresh. For classic and power-meter classes the controller stays null.
        /// </summary>
        internal void InitFromManager(dravivioDeviceManager manager)
        {
            this.devManager = manager;
            resistanceControllerDevice = null;
            if (trainerType.TrainerClass == dravivioTrainerTypeClass.CLASSIC_GENERAL)
            {
                transformModel = new dravivioDeviceSpeedToPowerModel(trainerType);
                return;
            }
            if (trainerType.TrainerClass == dravivioTrainerTypeClass.POWERMETER_GENERAL)
            {
                return;
            }

            foreach (var dev in manager.Devices.ToArray())
            {
                if (dev.DeviceInfo.RepresentedTrainerInfo != null)
                {
                    resistanceControllerDevice = dev;
                    break;
                }
            }
        }

        public dravivioTrainerType TrainerType
        {
            get { return trainerType; }
            set
            {
                if (trnSet)
                    throw new InvalidOperationException("cannot rewrite Trainer Type !!!");
                trnSet = true;
                trainerType = value;
            }
        }

        /// <summary>
        /// True only for MOCK-class trainers while MockDeviceAsReal is off.
        /// </summary>
        public bool IsMock { get { return !dravivioApplicationBackendConfig.MockDeviceAsReal && trainerType.TrainerClass == dravivioTrainerTypeClass.MOCK; } }

        /// <summary>
        /// Checks in order of preference: a controller accepting SetPower, then any managed device
        /// reporting Power, and otherwise speed-to-power estimation.
        /// </summary>
        public dravivioDeviceTrainerMode ControlType
        {
            get
            {
                if (resistanceControllerDevice != null && resistanceControllerDevice.SupportCommandType(dravivioDeviceCommandType.SetPower))
                {
                    return dravivioDeviceTrainerMode.Controllable;
                }
                foreach (var dev in devManager.Devices)
                {
                    if (dev.DeviceInfo.SupportedAttributes.Contains(dravivioAttribute.Power))
                    {
                        return dravivioDeviceTrainerMode.PowerToSpeed;
                    }
                }
                return dravivioDeviceTrainerMode.SpeedToPower;
            }
        }

        /// <summary>
        /// True for both Controllable and PowerToSpeed.
        /// </summary>
        public bool ControlTypeCurrentFormula
        {
            get { return ControlType != dravivioDeviceTrainerMode.SpeedToPower; }
        }
    }
}
