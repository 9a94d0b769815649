/*
 * Holds a timeout and decides, against a timestamp owned by the caller, whether that much time has
 * passed. The struct stores no time itself, so each caller keeps its own last-time field.
 */
using System;

namespace MPCommon
{
    public struct TimeOutDecision
    {
        public TimeSpan TimeOut;

        public TimeOutDecision(TimeSpan timeOut)
        {
            this.TimeOut = timeOut;
        }

        public void Reset(out DateTime time)
        {
            time = DateTime.MinValue;
        }

        public void Set(out DateTime time)
        {
            time = DateTime.UtcNow;
        }

        // return true if we have to do action, setting last time value
        public bool CheckAndSet(ref DateTime time)
        {
            var now = DateTime.UtcNow;

            // After Reset sets DateTime.MinValue, this test is true on the first check for any
            // timeout that is not huge.
            if (time + TimeOut <= now)
            {
                time = now;
                return true;
            }

            return false;
        }
    }
}
