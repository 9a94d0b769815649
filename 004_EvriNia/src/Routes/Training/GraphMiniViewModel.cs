/*
 * View model for the compact graph; it sets a 20-minute visible time window with ratio 0.9, and it
 * exposes a fixed height of 220.
 */
using System;
using alroVel.Activity;

namespace EvriNia.Routes.Training
{
    public class GraphMiniViewModel : ProfileGraphViewModelBase
    {
		public const int HEIGHT = 220;

        public GraphMiniViewModel(dravivioActivity activity)
            : base(activity)
        {
            _time.Visible = TimeSpan.FromMinutes(20);
            _time.Ratio = 0.9;
        }
    }
}
