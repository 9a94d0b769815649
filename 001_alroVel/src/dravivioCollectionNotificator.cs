/*
 * Keeps a list behind a recursive reader-writer lock: lookups and snapshots take the read lock,
 * and changes take the write lock. Each single add or removal raises ItemAdded or ItemRemoved plus
 * a CollectionChanged carrying its index, while Clear raises only a reset. Items that report
 * property changes are subscribed when added, so their changes come out as ItemChanged, and are
 * unsubscribed when removed or cleared. Enumeration, CopyTo, RemoveAll and Exists work on a
 * snapshot taken under the read lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using alroVel.Synchronization;

namespace alroVel
{
    /// <summary>
    /// Thread safe list which notifies about added, removed and changed items.
    /// </summary>
    public class dravivioCollectionNotificator<T> : dravivioEventRaiser, IList<T>, INotifyCollectionChanged
    {
        /// <summary>
        /// Recursion is allowed so that a call already holding the lock, such as AddIfNotContains
        /// calling Add, can take it again on the same thread.
        /// </summary>
        protected ReaderWriterLockSlim rwLockList = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        protected List<T> internalList = new List<T>();

        private dravivioWeakEvent<EventHandler> _ItemAdded;
        private dravivioWeakEvent<EventHandler> _ItemRemoved;
        private dravivioWeakEvent<PropertyChangedEventHandler> _ItemChanged;
        private dravivioWeakEvent<NotifyCollectionChangedEventHandler> _CollectionChanged;

        /// <summary>
        /// Raised after an item is added, the sender is the item.
        /// </summary>
        public event EventHandler ItemAdded { add { _ItemAdded += value; } remove { _ItemAdded -= value; } }

        /// <summary>
        /// Raised after an item is removed, the sender is the item.
        /// </summary>
        public event EventHandler ItemRemoved { add { _ItemRemoved += value; } remove { _ItemRemoved -= value; } }

        /// <summary>
        /// Raised when a property of an item changes, the sender is the item.
        /// </summary>
        public event PropertyChangedEventHandler ItemChanged { add { _ItemChanged += value; } remove { _ItemChanged -= value; } }

        public event NotifyCollectionChangedEventHandler CollectionChanged { add { _CollectionChanged += value; } remove { _CollectionChanged -= value; } }

        public T this[int index]
        {
            get
            {
                rwLockList.EnterReadLock();
                try
                {
                    return internalList[index];
                }
                finally
                {
                    rwLockList.ExitReadLock();
                }
            }
            // Replacing is a removal followed by an insertion, each under its own lock, so
            // handlers see Remove and then Add rather than Replace, and another thread can act
            // between the two.
            set
            {
                RemoveAt(index);
                Insert(index, value);
            }
        }

        public int Count
        {
            get
            {
                rwLockList.EnterReadLock();
                try
                {
                    return internalList.Count;
                }
                finally
                {
                    rwLockList.ExitReadLock();
                }
            }
        }

        bool ICollection<T>.IsReadOnly => false;

        public virtual void Add(T item)
        {
            int index;
            rwLockList.EnterWriteLock();
            try
            {
                internalList.Add(item);
                // Read inside the lock so the event gets the position the item actually took, even
                // if another thread adds right after.
                index = internalList.Count - 1;
            }
            finally
            {
                rwLockList.ExitWriteLock();
            }
            // Raised after the lock is released, so a handler may find the list already changed
            // again.
            OnItemAdded(item, index);
        }

        public virtual void Insert(int index, T item)
        {
            rwLockList.EnterWriteLock();
            try
            {
                // An index outside 0 to Count throws here; the finally block still releases the
                // lock, and no event is raised.
                internalList.Insert(index, item);
            }
            finally
            {
                rwLockList.ExitWriteLock();
            }
            OnItemAdded(item, index);
        }

        public virtual bool Remove(T item)
        {
            int index;
            rwLockList.EnterWriteLock();
            try
            {
                // Equality finds only the first equal item; an item not in the list returns false
                // with no event.
                index = internalList.IndexOf(item);
                if (index < 0)
                {
                    return false;
                }
                internalList.RemoveAt(index);
            }
            finally
            {
                rwLockList.ExitWriteLock();
            }
            OnItemRemoved(item, index);
            return true;
        }

        public void RemoveAt(int index)
        {
            T item;
            rwLockList.EnterWriteLock();
            try
            {
                // An index out of range throws before anything is removed, and no event follows.
                item = internalList[index];
                internalList.RemoveAt(index);
            }
            finally
            {
                rwLockList.ExitWriteLock();
            }
            OnItemRemoved(item, index);
        }

        public void AddRange(IEnumerable<T> items)
        {
            // Each item is added under its own lock with its own events, so another thread's
            // change can land between two of them.
            foreach (T item in items)
            {
                Add(item);
            }
        }

        public bool AddIfNotContains(T item)
        {
            rwLockList.EnterWriteLock();
            try
            {
                if (internalList.Contains(item))
                {
                    return false;
                }
                // Add takes the write lock again on the same thread, so here its events are raised
                // while the lock is still held.
                Add(item);
                return true;
            }
            finally
            {
                rwLockList.ExitWriteLock();
            }
        }

        public int RemoveAll(Predicate<T> match)
        {
            int count = 0;
            // Works on a snapshot and removes one equal item per match: for [a, b, a] with a
            // predicate true for a, it removes both a and returns 2. An item another thread
            // already removed is not counted.
            foreach (T item in ToArray())
            {
                if (match(item) && Remove(item))
                {
                    count++;
                }
            }
            return count;
        }

        public bool Exists(Predicate<T> match)
        {
            // Tests a snapshot, so the predicate runs without the lock held.
            return Array.Exists(ToArray(), match);
        }

        /// <summary>
        /// Empties the list at once: no ItemRemoved for each item, only a reset of the collection.
        /// </summary>
        public void Clear()
        {
            T[] items;
            rwLockList.EnterWriteLock();
            try
            {
                items = internalList.ToArray();
                internalList.Clear();
            }
            finally
            {
                rwLockList.ExitWriteLock();
            }
            // Unsubscribing from the snapshot after the lock is released undoes each subscription
            // made when the items were added.
            foreach (var propChanger in items.OfType<INotifyPropertyChanged>())
            {
                propChanger.PropertyChanged -= propChanger_PropertyChanged;
            }
            CallEvent(_CollectionChanged, this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Merges the other list into this one: items with the same key are updated, new ones added, missing ones removed.
        /// </summary>
        public void Update<TKey>(IEnumerable<T> other, Func<T, TKey> key, Action<T, T> update)
        {
            rwLockList.EnterWriteLock();
            try
            {
                // The helper gets this list and runs with the write lock held, so other threads
                // can neither read nor change the list until the merge ends.
                dravivioSimpleListUpdaterHelper.Create(this, key, update).UpdateList(other);
            }
            finally
            {
                rwLockList.ExitWriteLock();
            }
        }

        public bool Contains(T item)
        {
            return IndexOf(item) >= 0;
        }

        public int IndexOf(T item)
        {
            rwLockList.EnterReadLock();
            try
            {
                return internalList.IndexOf(item);
            }
            finally
            {
                rwLockList.ExitReadLock();
            }
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            // Copies a snapshot; the array needs room from arrayIndex for as many items as the
            // list held when the snapshot was taken.
            ToArray().CopyTo(array, arrayIndex);
        }

        public IEnumerator<T> GetEnumerator()
        {
            // Enumerates a copy, so the list can change during a foreach without an exception, and
            // the loop does not see those changes.
            return ((IEnumerable<T>)ToArray()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        protected virtual void propChanger_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            CallEvent(_ItemChanged, sender, e);
        }

        public T[] ToArray()
        {
            rwLockList.EnterReadLock();
            try
            {
                return internalList.ToArray();
            }
            finally
            {
                rwLockList.ExitReadLock();
            }
        }

        private void OnItemAdded(T item, int index)
        {
            // An item added twice is subscribed twice, so each of its property changes raises
            // ItemChanged twice until one copy is removed.
            INotifyPropertyChanged propChanger = item as INotifyPropertyChanged;
            if (propChanger != null)
            {
                propChanger.PropertyChanged += propChanger_PropertyChanged;
            }
            // ItemAdded goes first with the item as sender, then CollectionChanged with the list
            // as sender and the item's index.
            CallEvent(_ItemAdded, item, EventArgs.Empty);
            CallEvent(_CollectionChanged, this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        private void OnItemRemoved(T item, int index)
        {
            INotifyPropertyChanged propChanger = item as INotifyPropertyChanged;
            if (propChanger != null)
            {
                propChanger.PropertyChanged -= propChanger_PropertyChanged;
            }
            CallEvent(_ItemRemoved, item, EventArgs.Empty);
            CallEvent(_CollectionChanged, this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
        }
    }
}
