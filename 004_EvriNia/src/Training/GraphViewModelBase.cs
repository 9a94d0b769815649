/*
 * Supplies chart series for a training activity: the power, heart and cadence timeseries become
 * OxyPlot points whose X is seconds counted back from the newest sample. A DispatcherTimer is
 * started in DoLoad and stopped in DoUnload. On each tick it refreshes Time from the activity and
 * bumps InvalidateFlag, raising a change notification for views bound to it. MaxPower gives the
 * chart its upper bound: it starts at DefaultMaxPower plus 20 and is replaced once PowerData has
 * been read through to its end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using alroVel;
using alroVel.Activity;
using OxyPlot;
using EvriNia.Controls.Graph;

namespace EvriNia.Training
{
    public abstract class GraphViewModelBase : SubscribedViewModelBase
    {
        /// <summary>
        /// Headroom added on top of either the default power or the measured peak when MaxPower is
        /// computed.
        /// </summary>
        public const double MaxPowerOffset = 20.0;

        protected readonly dravivioActivity _activity;
        protected readonly double _ftpPower;
        protected readonly TimeShifter _time;

        protected readonly System.Windows.Threading.DispatcherTimer _timer;
        
        private double? _maxPower;
        /// <summary>
        /// Its value carries no meaning of its own; InvalidateView only increments it so that a
        /// change notification for InvalidateFlag can be raised.
        /// </summary>
        private int _invalidateFlag;

        /// <summary>
        /// Base used for MaxPower when no power has been read yet; subclasses may override it, and
        /// it returns the user's FTP if they don't.
        /// </summary>
        protected virtual double DefaultMaxPower
        {
            get { return _ftpPower; }
        }

        public dravivioActivity Activity
        {
            get { return _activity; }
        }
        
        public double FtpPower
        {
            get { return _ftpPower; }
        }

        public TimeShifter Time
        {
            get { return _time; }
        }

        public double MaxPower
        {
            get
            {
                // Lazily seeded, so with an FTP of 250 the first read gives 270 until
                // ReadPowerData sets a value.
                if (!_maxPower.HasValue)
                    _maxPower = DefaultMaxPower + MaxPowerOffset;
                
                return _maxPower.Value;
            }
            private set
            {
                if (_maxPower != value)
                {
                    _maxPower = value;
                    NotifyOfPropertyChange(nameof(MaxPower));
                }
            }
        }

        public int InvalidateFlag
        {
            get { return _invalidateFlag; }
        }

        public IEnumerable<DataPoint> PowerData
        {
            get { return ReadPowerData(); }
        }
        
        public IEnumerable<DataPoint> HeartData
        {
            get { return ReadActivityData(dravivioAttribute.Heart); }
        }

        public IEnumerable<DataPoint> CadenceData
        {
            get { return ReadActivityData(dravivioAttribute.Cadence); }
        }

        public GraphViewModelBase(dravivioActivity activity)
        {
            if (activity == null)
                throw new ArgumentNullException(nameof(activity));

            _activity = activity;
            _ftpPower = _activity.Statistic.UserFTP;
            _time = new TimeShifter();
            _time.Elapsed = _activity.TimeseriesDuration();
            
            _timer = new System.Windows.Threading.DispatcherTimer();
            _timer.Tick += timer_Tick;
        }

        /// <summary>
        /// Each tick first reapplies the timer interval from the activity, then copies the
        /// activity's current timeseries duration into Time, then invalidates the view.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            ((System.Windows.Threading.DispatcherTimer)sender).SetInterval(_activity);
            
            _time.Elapsed = _activity.TimeseriesDuration();
            InvalidateView();
        }

        /// <summary>
        /// Yields the power points unchanged while tracking the peak, with DefaultMaxPower as the
        /// floor. MaxPower is set only after the caller enumerates to the end, so a partial read
        /// leaves it unchanged. For example, FTP 250 and a peak of 300 give 320, and a peak below
        /// 250 gives 270.
        /// </summary>
        private IEnumerable<DataPoint> ReadPowerData()
        {
            var maxPower = DefaultMaxPower;
            foreach (var p in ReadActivityData(dravivioAttribute.Power))
            {
                var power = p.Y;
                if (maxPower < power)
                    maxPower = power;

                yield return p;
            }

            MaxPower = maxPower + MaxPowerOffset;
        }

        /// <summary>
        /// Walks the values newest-first: they are reversed, and X grows by the interval converted
        /// from milliseconds to seconds. With a 500 ms interval and values [a, b, c], the points
        /// are (0, c), (0.5, b), (1, a). Nothing is yielded when GetTimeseries returns null.
        /// </summary>
        protected IEnumerable<DataPoint> ReadActivityData(dravivioAttribute attribute)
        {
            var activity = _activity;
            if (activity == null)
                yield break;

            var timeseries = activity.GetTimeseries(attribute);
            if (timeseries == null)
                yield break;

            var time = 0d;
            var interval = TimeSpan.FromMilliseconds(timeseries.Interval).TotalSeconds;
            foreach (var value in Enumerable.Reverse(timeseries.Values))
            {
                yield return new DataPoint(time, value);
                time += interval;
            }
        }

        protected override void DoLoad()
        {
            base.DoLoad();
            
            _timer.SetInterval(_activity);
            _timer.Start();
        }

        protected override void DoUnload()
        {
            _timer.Stop();
            
            base.DoUnload();
        }

        public void InvalidateView()
        {
            ++_invalidateFlag;
            NotifyOfPropertyChange(() => InvalidateFlag);
        }
    }
}
