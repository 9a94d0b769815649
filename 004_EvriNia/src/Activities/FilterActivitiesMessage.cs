/*
 * Carries one snapshot of the activities filter selection from ActivitiesFilterViewModel.Filter to
 * ActivitiesViewModel.Handle. All four values are set once in the constructor, and the private
 * setters keep them fixed afterwards.
 */
using alroVel.Training;
using System;
using EvriNia.Routes;

namespace EvriNia.Activities
{
    public class FilterActivitiesMessage
    {

        #region Properties
        public SortedBy SortedBy { get; private set; }

        public Distance Distance { get; private set; }

        public dravivioTrainingType Type { get; private set; }

        public Duration Duration { get; private set; }

        #endregion

        #region Constructor
        /// <summary>
        /// The argument order is sort, distance, type, duration, which differs from the property
        /// order.
        /// </summary>
        public FilterActivitiesMessage(SortedBy sort, Distance distance, dravivioTrainingType type, Duration duration)
        {
            SortedBy = sort;
            Distance = distance;
            Type = type;
            Duration = duration;
        }

        #endregion
    }
}
