/*
 * Immutable bar on a time axis, made of a non-negative start, a positive duration and a size.
 * Split cuts a bar at a time point into the parts before and after it. Equality and hashing
 * compare all three fields by value.
 */
using System;

namespace EvriNia.Controls.Graph
{
    /// <summary>
    /// Profile value.
    /// </summary>
    public sealed class ProfileValue : IEquatable<ProfileValue>
    {
        #region Fields
        private readonly TimeSpan _time;
        private readonly TimeSpan _duration;
        private readonly double _size;
        #endregion

        #region Properties
        public TimeSpan Time
        {
            get { return _time; }
        }

        public TimeSpan Duration
        {
            get { return _duration; }
        }

        public double Size
        {
            get { return _size; }
        }
        #endregion

        #region Initialization
        public ProfileValue(TimeSpan time, TimeSpan duration, double size)
        {
            if (time < TimeSpan.Zero)
                throw new ArgumentOutOfRangeException("time");
            if (duration <= TimeSpan.Zero)
                throw new ArgumentOutOfRangeException("duration");

            _time = time;
            _duration = duration;
            _size = size;
        }
        #endregion

        #region Methods
        public void Split(TimeSpan time, out ProfileValue before, out ProfileValue after)
        {
            // A cut at or before the start leaves the whole bar after it, returned as the same
            // instance.
            if (time <= _time)
            {
                before = null;
                after = this;
            }
            else if (time >= _time + _duration)
            {
                // A cut at or after the end leaves the whole bar before it.
                before = this;
                after = null;
            }
            else
            {
                // Strict bounds keep both durations positive. Example: start 10s, duration 30s,
                // cut at 25s gives (10s, 15s) and (25s, 15s).
                before = new ProfileValue(_time, time - _time, _size);
                after = new ProfileValue(time, _time + _duration - time, _size);
            }
        }

        public bool Equals(ProfileValue other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(other, this))
                return true;

            // Size is compared with exact double equality.
            return other._time == _time && other._duration == _duration && other._size == _size;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ProfileValue);
        }

        public override int GetHashCode()
        {
            // Combines the same three fields that Equals compares, so equal values hash equally.
            return _time.GetHashCode() ^ _duration.GetHashCode() ^ _size.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("{0} (+{1}) -> {2}", _time, _duration, _size);
        }
        #endregion
    }
}
