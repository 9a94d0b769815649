/*
 * Keeps workouts keyed by Id in a weak synchronized cache, so each Id maps to a single shared
 * instance. AddOrUpdate merges new data into an existing instance instead of replacing it. Save
 * only raises onSave, leaving the actual persistence to subscribers such as the file storage
 * manager.
 */
using alroVel.Synchronization;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using alroVel.Collections;

namespace alroVel.Workout
{
    public class dravivioWorkoutCache : WeakSynchronizedCache<int, dravivioWorkout>, dravivioIStorable
    {
        public event dravivioStorageAction onSave
        {
            add { _onSave += value; }
            remove { _onSave -= value; }
        }
        private dravivioWeakEvent<dravivioStorageAction> _onSave;

        /// <summary>
        /// Runs under the write lock of _items. When an instance already exists for item.Id, the
        /// new data is merged into it and the existing instance is returned, so callers must use
        /// the return value rather than the argument.
        /// </summary>
        public dravivioWorkout AddOrUpdate(dravivioWorkout item)
        {
            using (_items.Lock.EnterWriteLock())
            {
                dravivioWorkout existingItem = _weakItems.GetValueOrDefault(item.Id);
                if (existingItem != null)
                {
                    existingItem.UpdateFromObject(item);
                    item = existingItem;
                }
                else
                {
                    _weakItems.Add(item.Id, item);
                }
            }
            return item;
        }

        public void AddRange(IEnumerable<dravivioWorkout> items)
        {
            AddRangeValues(items, w => w.Id);
        }


        #region Storage

        /// <summary>
        /// Notifies every onSave subscriber with this cache as the storable object.
        /// </summary>
        public void Save()
        {
            if (_onSave != null) _onSave.Call(this);
        }


        public dravivioEditFingerPrint CreateEditFingerPrint()
        {
            throw new NotSupportedException();
        }

        public bool ShouldBeSaved(dravivioEditFingerPrint prevStateFingerprint)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
