/*
 * Keeps one shared overview instance per route id and tells listeners when the overview data
 * should be written out.
 */
using System;
using alroVel.Collections;
using System.Collections.Generic;

namespace alroVel.Route
{
    public class dravivioRouteOverviewCache : WeakSynchronizedCache<int, dravivioRouteOverview>, dravivioIStorable
    {
        private dravivioWeakEvent<dravivioStorageAction> _onSave;

        public event dravivioStorageAction onSave
        {
            add { _onSave += value; }
            remove { _onSave -= value; }
        }

        public dravivioRouteOverview AddOrUpdate(dravivioRouteOverview item)
        {
            // Under the write lock, a new id stores the given item. A known id copies the new data
            // into the stored instance and returns that instance, so callers should keep the
            // returned object rather than their argument.
            using (_items.Lock.EnterWriteLock())
            {
                var weak = _weakItems.GetValueOrDefault(item.ID);
                if (weak == null) _weakItems.Add(item.ID, item);
                else
                {
                    weak.Update(item);
                    item = weak;
                }
            }

            return item;
        }

        public void AddRange(IEnumerable<dravivioRouteOverview> items)
        {
            AddRangeValues(items, r => r.ID);
        }

        public void Save()
        {
            // With no subscribers this does nothing; otherwise it passes this cache to them.
            if (_onSave != null)
                _onSave.Call(this);
        }

        public dravivioEditFingerPrint CreateEditFingerPrint()
        {
            // Edit fingerprints are not supported, so both fingerprint members throw.
            throw new NotSupportedException();
        }

        public bool ShouldBeSaved(dravivioEditFingerPrint prevStateFingerprint)
        {
            throw new NotSupportedException();
        }
    }
}
