using System.Threading;

namespace EvriNia.Helper
{
    /// <summary>
    /// A flag that threads read and set at once (a field of it starts false).
    /// </summary>
    public struct AtomicBool
    {
        /// <summary>
        /// Holds 0 or 1, since Interlocked and Volatile have no bool overloads.
        /// </summary>
        private int value;

        public bool Value
        {
            get { return Volatile.Read(ref value) != 0; }
        }

        /// <summary>Sets the flag and returns what it was.</summary>
        public bool GetAndSet(bool newValue)
        {
            return Interlocked.Exchange(ref value, newValue ? 1 : 0) != 0;
        }
    }
}
