using System;
using System.Windows.Threading;
using alroVel.Activity;

namespace EvriNia.Controls.Graph
{
    public static class GraphTimerExtensions
    {
        private const int MAX_REDRAWS_PER_RIDE = 600;

        /// <summary>
        /// A graph of the activity redraws every second, and less often as the ride gets long.
        /// </summary>
        public static void SetInterval(this DispatcherTimer timer, dravivioActivity activity)
        {
            timer.Interval = TimeSpan.FromSeconds(Math.Max(1, activity.TimeseriesDuration().TotalSeconds / MAX_REDRAWS_PER_RIDE));
        }
    }
}
