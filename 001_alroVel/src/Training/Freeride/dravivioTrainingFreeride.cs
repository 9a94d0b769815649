using System.Linq;
using alroVel.Device;

namespace alroVel.Training.Freeride
{
    /// <summary>
    /// A ride without a route or workout: the riders set their trainer's power, or a slope where all trainers can
    /// take one.
    /// </summary>
    public class dravivioTrainingFreeride : dravivioTraining
    {
        /// <summary>The trainers get the riders' slope instead of their power.</summary>
        public bool SlopeMode { get; set; }

        /// <summary>
        /// Every rider's trainer is controllable, so it can ride a slope.
        /// </summary>
        public bool CanSlopeMode
        {
            get { return LocalMembers.Length > 0 && LocalMembers.All(m => m.User.DeviceManager?.Trainer?.ControlType == dravivioDeviceTrainerMode.Controllable); }
        }

        public override dravivioTrainingType TrainingType
        {
            get { return dravivioTrainingType.FreeRide; }
        }
    }
}
