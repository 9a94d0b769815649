using System;
using Caliburn.Micro;

namespace EvriNia.Training
{
    /// <summary>
    /// The rider stopped pedalling long ago and the ride stopped: the rider saves or deletes it.
    /// </summary>
    public class AutoStopDialogViewModel : PropertyChangedBase
    {
        public Action SaveRideAction { get; set; }

        public Action DeleteRideAction { get; set; }

        /// <summary>
        /// Does nothing when no action is set.
        /// </summary>
        public void SaveRide()
        {
            SaveRideAction?.Invoke();
        }

        /// <summary>
        /// Does nothing when no action is set.
        /// </summary>
        public void DeleteRide()
        {
            DeleteRideAction?.Invoke();
        }
    }
}
