namespace alroVel.Device.PageReader
{
    /// <summary>
    /// Decodes the data pages a device sends into attribute values.
    /// </summary>
    public abstract class dravivioDevicePageReader
    {
        /// <summary>
        /// The values in the page (none when the page holds no new value).
        /// </summary>
        public abstract dravivioAttributeValue[] ReceiveData(byte[] data);

        public virtual void ApplyEnnvironmentSettings(dravivioIDeviceEnvironment settings)
        {
        }
    }

    /// <summary>
    /// Revolutions per second from a cumulative revolution count and the time of its last event, both wrapping around.
    /// </summary>
    internal class dravivioRevolutionCounter
    {
        private readonly uint countMask;
        private readonly double ticksPerSecond;
        private uint lastCount;
        private ushort lastTime;
        private bool started;

        public dravivioRevolutionCounter(uint countMask, double ticksPerSecond)
        {
            this.countMask = countMask;
            this.ticksPerSecond = ticksPerSecond;
        }

        /// <summary>
        /// Null for the first event and for a repeated one.
        /// </summary>
        public double? Record(uint count, ushort time)
        {
            uint revolutions = (count - lastCount) & countMask;
            ushort ticks = unchecked((ushort)(time - lastTime));
            bool first = !started;
            started = true;
            lastCount = count;
            lastTime = time;
            if (first || ticks == 0)
                return null;
            return revolutions * ticksPerSecond / ticks;
        }
    }
}
