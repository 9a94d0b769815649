/*
 * Holds the user's route categories, each with its own list of route overviews, and links their
 * saving. Each added entry has its route list's save event wired to a handler that saves this
 * collection without synchronizing and then fires the shared overview cache's save; a removed
 * entry is unhooked. Downloaded categories are merged under the write lock by a nested helper that
 * matches entries by category id. Synchronization is handed to a dedicated synchronizer with a
 * one-day period.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using alroVel.Api;
using alroVel.Category;
using alroVel.Synchronization;

namespace alroVel.Route
{
    [XmlRoot("CategoryRoutes")]
	public class dravivioCategoryRoutesList : dravivioSynchronizableCollection<dravivioCategoryRoutes>
    {
        private static readonly TimeSpan SYNC_PERIOD = TimeSpan.FromDays(1);

        private dravivioRouteOverviewCache routeCache;

        public dravivioCategoryRoutesList(User.dravivioUser owner, dravivioRouteOverviewCache routeCache)
            : base(owner)
        {
            this.routeCache = routeCache;
            this.ItemAdded += new EventHandler(DravivioCategoryRoutesList_ItemAdded);
            this.ItemRemoved += new EventHandler(DravivioCategoryRoutesList_ItemRemoved);
        }

        private void DravivioCategoryRoutesList_ItemAdded(object sender, EventArgs e)
        {
            ((dravivioCategoryRoutes)sender).Routes.onSave += Routes_onSave;
        }

        private void DravivioCategoryRoutesList_ItemRemoved(object sender, EventArgs e)
        {
            ((dravivioCategoryRoutes)sender).Routes.onSave -= Routes_onSave;
        }

        /// <summary>
        /// Runs when any entry's route list saves. The category list is written first, without
        /// starting a synchronization, and the overview cache's save event fires after it.
        /// </summary>
        void Routes_onSave(dravivioIStorable storageObject)
        {
            SaveWithoutSynchronization();
            routeCache.Save();
        }

        //synchronication
        public override TimeSpan SynchronizationPeriod
        {
            get { return SYNC_PERIOD; }
        }

        public dravivioCategoryRoutes AddCategory(dravivioCategory category)
        {
            dravivioCategoryRoutes cr = new dravivioCategoryRoutes(category, this.ListOwner, routeCache);
            Add(cr);
            return cr;
        }

        public void UpdateCategories(List<dravivioCategory> downloaded)
        {
            // The lock covers the whole merge and is released in finally, so an exception during
            // the merge does not leave it held.
            this.rwLockList.EnterWriteLock();
            try
            {
                new UpdateHelper(this).UpdateList(downloaded);
            }
            finally
            {
                this.rwLockList.ExitWriteLock();
            }
        }

        public dravivioCategoryRoutes GetByCategoryId(int id)
        {
            // Returns null when no entry has this category id; if several do, the first one wins.
            return this.FirstOrDefault(c => c.Category.Id == id);
        }

        protected override void CreateSynchronizer()
        {
            _synchronizer = new dravivioCategoryRoutesListSynchronizer(this);
        }

        /// <summary>
        /// Supplies the merge rules. Entries match downloaded categories by id, and a new category
        /// is added through AddCategory so it gets its own route list. A match has its category
        /// updated in place, and an entry that is gone is removed through Remove.
        /// </summary>
        private class UpdateHelper : dravivioListUpdaterHelper<dravivioCategoryRoutes, dravivioCategory>
        {
            private dravivioCategoryRoutesList list;

            internal UpdateHelper(dravivioCategoryRoutesList list)
            {
                this.list = list;
            }

            protected override List<dravivioCategoryRoutes> ToList()
            {
                return list.ToList();
            }

            protected override Predicate<dravivioCategoryRoutes> GetEqualPredicate(dravivioCategory otherItem)
            {
                return crl => crl.Category.Id == otherItem.Id;
            }

            protected override void AddItem(dravivioCategory otherItem)
            {
                list.AddCategory(otherItem);
            }

            protected override void UpdateItem(dravivioCategoryRoutes thizItem, dravivioCategory otherItem)
            {
                thizItem.Category.Update(otherItem);
            }

            protected override void RemoveItem(dravivioCategoryRoutes thizItem)
            {
                list.Remove(thizItem);
            }
        }
    }
}
