using System;
using System.Collections.Generic;

namespace EvriNia.Controls.Graph
{
    /// <summary>
    /// Values made by the factory on first use and kept for their key; past the capacity the oldest go.
    /// </summary>
    public class Cache<TKey, TValue>
    {
        private readonly int capacity;
        private readonly Func<TKey, TValue> factory;
        private readonly Dictionary<TKey, TValue> values = new Dictionary<TKey, TValue>();
        private readonly Queue<TKey> order = new Queue<TKey>();

        public Cache(int capacity, Func<TKey, TValue> factory)
        {
            this.capacity = capacity;
            this.factory = factory;
        }

        public TValue this[TKey key]
        {
            get
            {
                lock (values)
                {
                    TValue value;
                    if (values.TryGetValue(key, out value))
                        return value;
                    if (values.Count >= capacity)
                        values.Remove(order.Dequeue());
                    value = factory(key);
                    values.Add(key, value);
                    order.Enqueue(key);
                    return value;
                }
            }
        }

        public void Flush()
        {
            lock (values)
            {
                values.Clear();
                order.Clear();
            }
        }
    }
}
