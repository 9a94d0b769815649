using System;
using Caliburn.Micro;

namespace EvriNia.Controls.Graph
{
    /// <summary>
    /// The time range (in seconds) a graph's time axis shows: the whole ride, or, when <see cref="Visible"/> is set,
    /// the last span of that length with the elapsed time at <see cref="Ratio"/> of its width; never past the
    /// absolute maximum when one is set.
    /// </summary>
    public class TimeShifter : PropertyChangedBase
    {
        private TimeSpan _elapsed;
        private TimeSpan _visible;
        /// <summary>
        /// At 1 the elapsed time sits at the right edge of the visible span.
        /// </summary>
        private double _ratio = 1;
        private TimeSpan? _absoluteMaximum;

        public TimeSpan Elapsed
        {
            get { return _elapsed; }
            set
            {
                _elapsed = value;
                NotifyRange();
            }
        }

        public TimeSpan Visible
        {
            get { return _visible; }
            set
            {
                _visible = value;
                NotifyRange();
            }
        }

        public double Ratio
        {
            get { return _ratio; }
            set
            {
                _ratio = value;
                NotifyRange();
            }
        }

        public double Maximum
        {
            get
            {
                // Example: Visible 60 s, Elapsed 100 s, Ratio 0.75 gives max(60, 100 + 0.25 × 60)
                // = 115 and Minimum 55. With Elapsed 20 s it gives max(60, 35) = 60 and Minimum 0.
                double maximum = _visible > TimeSpan.Zero
                    ? Math.Max(_visible.TotalSeconds, _elapsed.TotalSeconds + (1 - _ratio) * _visible.TotalSeconds)
                    : _elapsed.TotalSeconds;
                return _absoluteMaximum.HasValue ? Math.Min(maximum, _absoluteMaximum.Value.TotalSeconds) : maximum;
            }
        }

        public double Minimum
        {
            get { return _visible > TimeSpan.Zero ? Math.Max(0, Maximum - _visible.TotalSeconds) : 0; }
        }

        public void SetAbsoluteMaximum(TimeSpan maximum)
        {
            _absoluteMaximum = maximum;
            NotifyRange();
        }

        /// <summary>
        /// Both bounds depend on every field, so each setter raises both.
        /// </summary>
        private void NotifyRange()
        {
            NotifyOfPropertyChange(nameof(Minimum));
            NotifyOfPropertyChange(nameof(Maximum));
        }
    }
}
