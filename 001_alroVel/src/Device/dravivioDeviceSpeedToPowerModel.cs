/*
 * Estimates power from speed with the trainer type's PowerCurve polynomial. The speed is scaled by
 * 3.6, the m/s to km/h factor, and PowerCurve[i] multiplies that value raised to i; a null or
 * empty curve gives 0. For example, speed 10 with curve [0, 2, 0.1] gives 36, then 0 + 72 + 129.6
 * = 201.6.
 */
using alroVel.Device.Trainer;
using System;

namespace alroVel.Device
{
    public class dravivioDeviceSpeedToPowerModel
    {
        dravivioTrainerType trainerType;

        public dravivioTrainerType TrainerModel { get { return trainerType; } }

        public double GetPowerForSpeed(double speed)
        {
            if (trainerType.PowerCurve == null)
                return 0;

            double power = 0;
            for (int i = 0; i < trainerType.PowerCurve.Length; i++)
            {
                power += Math.Pow(speed * 3.6f,i)*trainerType.PowerCurve[i];
            }
            return power;
        }

        public dravivioDeviceSpeedToPowerModel(dravivioTrainerType trainerType)
        {
            this.trainerType = trainerType;
        }
    }
}
