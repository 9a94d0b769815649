/*
 * Shared base for the profile graph view models; it adds a speed series and its unit symbol in the
 * activity owner's unit system. SpeedData is rebuilt on every read. ReadSpeedData takes the
 * activity's speed samples, converts them from m/s to km/h, and then converts them into the
 * owner's units, keeping each sample's X value.
 */
using System.Collections.Generic;
using System.Windows;
using alroVel;
using OxyPlot;
using EvriNia.Controls;
using EvriNia.Helper;
using EvriNia.Training;
using alroVel.Activity;

namespace EvriNia.Routes.Training
{
    public abstract class ProfileGraphViewModelBase : GraphViewModelBase
    {
        public string SpeedUnit
        {
            get
            {
                return UnitHelper.GetUnitSymbol(UnitHelper.Quantity.SpeedKmph, _activity.Owner.UnitSystem);
            }
        }

        public IEnumerable<DataPoint> SpeedData
        {
            // Each get returns a new lazy enumeration, so every consumer reads and converts the
            // data again.
            get { return ReadSpeedData(); }
        }

        public ProfileGraphViewModelBase(dravivioActivity activity)
            : base(activity)
        {
        }

        private IEnumerable<DataPoint> ReadSpeedData()
        {
            var unitSys = _activity.Owner.UnitSystem;
            foreach (DataPoint location in ReadActivityData(dravivioAttribute.SPEED))
            {
                // m/s -> km/h
                var value = System.Convert.ToSingle(location.Y) * 3.6f;
                yield return new DataPoint(location.X, UnitHelper.ConvertUnitFromMetric(UnitHelper.Quantity.SpeedKmph, value, unitSys));
            }
        }

        protected override void OnViewAttached(object view, object context)
        {
            // The view is cast to FrameworkElement, so any attached view must derive from it.
            base.OnViewAttached(view, context);
            ((FrameworkElement)view).EnsureLoading(this);
        }
    }
}
