using alroVel.Device;

namespace alroVel.OnlineRace
{
    public static class dravivioOnlineRaceDeviceFilterHelper
    {
        /// <summary>
        /// The trainer may ride a race of the filter: a race for smart trainers needs one whose resistance the
        /// program controls.
        /// </summary>
        public static bool CheckTrainer(dravivioDeviceTrainer trainer, dravivioOnlineRaceDeviceFilter filter)
        {
            if ((filter & dravivioOnlineRaceDeviceFilter.Smart) == 0)
                return true;
            return trainer != null && trainer.ControlType == dravivioDeviceTrainerMode.Controllable;
        }
    }
}
