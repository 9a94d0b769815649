/*
 * Caches values by key through weak references, guarded by one reader-writer lock. Reads share the
 * lock, and values are added only through the protected AddRangeValues under the exclusive write
 * lock. A value the garbage collector has reclaimed reads as null and is left out of Values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace alroVel.Collections
{
    /// <summary>
    /// Thread safe cache which holds its values by weak references: a value nobody else holds drops out of the cache.
    /// </summary>
    public class WeakSynchronizedCache<TKey, TValue> where TValue : class
    {
        protected readonly SynchronizedItems _items = new SynchronizedItems();
        protected readonly WeakValueDictionary _weakItems = new WeakValueDictionary();

        public TValue this[TKey key]
        {
            get
            {
                using (_items.Lock.EnterReadLock())
                {
                    // Null both for an unknown key and for a key whose value was collected; the
                    // entry of a collected value stays in the dictionary until that key is added
                    // again.
                    return _weakItems.GetValueOrDefault(key);
                }
            }
        }

        public IEnumerable<TValue> Values
        {
            get
            {
                using (_items.Lock.EnterReadLock())
                {
                    // ToList runs the lazy iterator while the read lock is still held; returning
                    // the iterator itself would walk the dictionary after the lock is released.
                    return _weakItems.Values.ToList();
                }
            }
        }

        protected void AddRangeValues(IEnumerable<TValue> items, Func<TValue, TKey> key)
        {
            using (_items.Lock.EnterWriteLock())
            {
                foreach (TValue item in items)
                {
                    // The key function runs under the write lock; a later item with the same key
                    // replaces an earlier one, and if it throws, the items already added stay.
                    _weakItems.Add(key(item), item);
                }
            }
        }

        protected class SynchronizedItems
        {
            public ReadWriteLock Lock { get; } = new ReadWriteLock();
        }

        protected class ReadWriteLock
        {
            /// <summary>
            /// Recursion lets a thread re-enter a lock it holds, but a thread holding the read lock
            /// still cannot take the write lock.
            /// </summary>
            private readonly ReaderWriterLockSlim rwLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

            public IDisposable EnterReadLock()
            {
                rwLock.EnterReadLock();
                return new Releaser(rwLock.ExitReadLock);
            }

            public IDisposable EnterWriteLock()
            {
                rwLock.EnterWriteLock();
                return new Releaser(rwLock.ExitWriteLock);
            }

            private class Releaser : IDisposable
            {
                private Action release;

                public Releaser(Action release)
                {
                    this.release = release;
                }

                public void Dispose()
                {
                    // Release runs once: a second Dispose finds null and does not exit the lock
                    // again.
                    release?.Invoke();
                    release = null;
                }
            }
        }

        protected class WeakValueDictionary
        {
            /// <summary>
            /// A plain Dictionary; every access in this class goes through the outer lock.
            /// </summary>
            private readonly Dictionary<TKey, WeakReference<TValue>> items = new Dictionary<TKey, WeakReference<TValue>>();

            public TValue GetValueOrDefault(TKey key)
            {
                WeakReference<TValue> weak;
                TValue value;
                if (items.TryGetValue(key, out weak) && weak.TryGetTarget(out value))
                {
                    return value;
                }
                return null;
            }

            /// <summary>
            /// Adds the value, or replaces the value stored under the same key.
            /// </summary>
            public void Add(TKey key, TValue value)
            {
                items[key] = new WeakReference<TValue>(value);
            }

            public IEnumerable<TValue> Values
            {
                get
                {
                    foreach (var weak in items.Values)
                    {
                        TValue value;
                        if (weak.TryGetTarget(out value))
                        {
                            yield return value;
                        }
                    }
                }
            }
        }
    }
}
