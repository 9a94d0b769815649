using System;
using System.Collections.Generic;
using System.Linq;

namespace alroVel.Device
{
    /// <summary>
    /// Smooths a jumpy value: the average of the last values recorded, at most a count of them and none older than a time limit.
    /// </summary>
    public class dravivioDeviceValueSmooting
    {
        private readonly int maxCount;
        private readonly TimeSpan timeLimit;
        private readonly Queue<KeyValuePair<DateTime, double>> values = new Queue<KeyValuePair<DateTime, double>>();

        public dravivioDeviceValueSmooting(int maxCount, TimeSpan timeLimit)
        {
            this.maxCount = maxCount;
            this.timeLimit = timeLimit;
        }

        /// <summary>
        /// Records the value and returns the smoothed one.
        /// </summary>
        public double RecordValue(double value)
        {
            var now = DateTime.Now;
            lock (values)
            {
                values.Enqueue(new KeyValuePair<DateTime, double>(now, value));
                while (values.Count > maxCount || now.Subtract(values.Peek().Key) > timeLimit)
                {
                    values.Dequeue();
                }
                return values.Average(v => v.Value);
            }
        }
    }
}
