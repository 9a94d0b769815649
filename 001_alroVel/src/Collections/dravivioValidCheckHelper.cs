using System;
using System.Collections.Generic;
using System.Linq;

namespace alroVel.Collections
{
    /// <summary>
    /// Remembers which keys were reported invalid, so that each change from valid to invalid is reported only once.
    /// </summary>
    public class dravivioValidCheckHelper<TKey>
    {
        private readonly HashSet<TKey> invalidKeys = new HashSet<TKey>();

        /// <summary>
        /// Returns true when the key has just become invalid.
        /// </summary>
        public bool CheckNewInvalid(TKey key, bool isValid)
        {
            // The lock makes concurrent checks of the same key report the change only once.
            lock (invalidKeys)
            {
                if (isValid)
                {
                    invalidKeys.Remove(key);
                    return false;
                }
                // Add returns false when the key is already present, so repeated invalid checks
                // give false until a valid check clears the key.
                return invalidKeys.Add(key);
            }
        }

        /// <summary>
        /// Returns the values which have just become invalid.
        /// </summary>
        public IEnumerable<TValue> GetNewInvalidValues<TValue>(IEnumerable<TValue> values, Func<TValue, TKey> key) where TValue : dravivioAttributeValue
        {
            // ToList runs the checks now. A lazy Where would recheck on every enumeration, and a
            // second pass would return nothing.
            return values.Where(v => CheckNewInvalid(key(v), v.IsValid)).ToList();
        }
    }
}
