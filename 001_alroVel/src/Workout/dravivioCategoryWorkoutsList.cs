/*
 * Keeps a per-user list of workout categories, each holding its own workout list, and refreshes it
 * from the server. The synchronizer starts a category download and, on success, merges the result
 * into the list under its write lock, saves it without starting another sync, and reports success.
 * The list re-saves itself and the workout cache whenever any category's workout list is saved.
 */
using alroVel.Api;
using alroVel.Category;
using alroVel.Synchronization;
using alroVel.User;
using System;
using System.Collections.Generic;
using System.Linq;

namespace alroVel.Workout
{
    /// <summary>
    /// At most one download is tracked at a time. A non-null opFind means a sync is in progress.
    /// </summary>
    public class dravivioCategoryWorkoutsListSynchronizer : dravivioSynchronizer
    {
        dravivioApiOperationGetWorkoutCategories opFind;

        dravivioCategoryWorkoutsList categoryWorkoutsList;

        public dravivioCategoryWorkoutsListSynchronizer(dravivioCategoryWorkoutsList list)
        {
            this.categoryWorkoutsList = list;
        }

        /// <summary>
        /// Unsubscribing before clearing the field keeps a finished or abandoned operation from
        /// calling back into this synchronizer.
        /// </summary>
        protected override void DeallocOperations()
        {
            if (opFind != null)
            {
                opFind.onFinish -= opFind_onFinish;
                opFind = null;
            }
        }

        public override bool SynchronizationRunning 
        {
            get { return (opFind != null);  }       
        }

        private void opFind_onFinish(dravivioApiOperation op)
        {
            // On failure nothing is merged or saved, and the base is told the sync failed.
            if (!op.Success)
            {
                SynchronizationFail();
                return;
            }

            var downloadedFiles = opFind.Result;

            categoryWorkoutsList.UpdateCategories(downloadedFiles);
            // The merge has just changed the list, so it is saved without starting another
            // synchronization.
            categoryWorkoutsList.SaveWithoutSynchronization();
            SynchronizationSucceed();
        }

        public override bool Synchronize()
        {
            // The base gate decides whether a sync may start now. When it refuses, no operation is
            // created and false is returned.
            if (!base.Synchronize())
            {
                return false;
            }

            opFind = new dravivioApiOperationGetWorkoutCategories(categoryWorkoutsList.ListOwner);
            opFind.onFinish += opFind_onFinish;
            opFind.Start();
            return true;
        }
    }


    /// <summary>
    /// A collection with one dravivioCategoryWorkouts per downloaded category, all sharing one
    /// workout cache.
    /// </summary>
    public class dravivioCategoryWorkoutsList : dravivioSynchronizableCollection<dravivioCategoryWorkouts>
    {
        dravivioWorkoutCache workoutCache;

        private static readonly TimeSpan SYNC_PERIOD = TimeSpan.FromDays(1);     // one day

        public dravivioCategoryWorkoutsList(dravivioUser owner, dravivioWorkoutCache workoutCache)
            : base(owner)
        {
            this.workoutCache = workoutCache;
            // The handlers receive the added or removed category wrapper as sender. They attach or
            // detach its workout list's onSave, so only categories currently in the list trigger
            // saves.
            this.ItemAdded += DravivioCategoryWorkoutsList_ItemAdded;
            this.ItemRemoved += DravivioCategoryWorkoutsList_ItemRemoved;
        }

        private void DravivioCategoryWorkoutsList_ItemAdded(object sender, EventArgs e)
        {
            ((dravivioCategoryWorkouts)sender).Workouts.onSave += Workouts_onSave;
        }

        private void DravivioCategoryWorkoutsList_ItemRemoved(object sender, EventArgs e)
        {
            ((dravivioCategoryWorkouts)sender).Workouts.onSave -= Workouts_onSave;
        }

        /// <summary>
        /// Any category's workout list being saved causes the whole category list and the shared
        /// cache to be saved too.
        /// </summary>
        void Workouts_onSave(dravivioIStorable storageObject)
        {
            this.SaveWithoutSynchronization();
            this.workoutCache.Save();
        }

        public override TimeSpan SynchronizationPeriod
        {
            get
            {
                return SYNC_PERIOD;
            }
        }

        public dravivioCategoryWorkouts AddCategory(dravivioCategory category)
        {
            dravivioCategoryWorkouts crl = new dravivioCategoryWorkouts(category, this.ListOwner, this.workoutCache);
            this.Add(crl);
            return crl;
        }

        /// <summary>
        /// The write lock covers the whole merge, so readers never see a half-updated list.
        /// </summary>
        public void UpdateCategories(List<dravivioCategory> downloaded)
        {
            rwLockList.EnterWriteLock();

            try
            {
                var updater = new UpdateHelper(this);
                updater.UpdateList(downloaded);
            }
            finally
            {
                rwLockList.ExitWriteLock();
            }
        }

        /// <summary>
        /// Returns null when no category has that id.
        /// </summary>
        public dravivioCategoryWorkouts GetByCategoryId(int id)
        {
            return this.FirstOrDefault(c => c.Category.Id == id);
        }

        protected override void CreateSynchronizer()
        {
            this._synchronizer = new dravivioCategoryWorkoutsListSynchronizer(this);
        }

        /// <summary>
        /// Supplies the hooks for the generic list updater. Items are matched by category Id; a new
        /// category is added through AddCategory, and a matched one has its Category updated in
        /// place, so its workout list is kept.
        /// </summary>
        private class UpdateHelper : dravivioListUpdaterHelper<dravivioCategoryWorkouts, dravivioCategory>
        {
            dravivioCategoryWorkoutsList list;

            internal UpdateHelper(dravivioCategoryWorkoutsList list)
            {
                this.list = list;
            }

            protected override List<dravivioCategoryWorkouts> ToList() { return list.ToList(); }

            protected override Predicate<dravivioCategoryWorkouts> GetEqualPredicate(dravivioCategory otherItem)
            {
                return crl => crl.Category.Id == otherItem.Id;
            }

            protected override void AddItem(dravivioCategory otherItem)
            {
                list.AddCategory(otherItem);
            }

            protected override void UpdateItem(dravivioCategoryWorkouts thizItem, dravivioCategory otherItem)
            {
                thizItem.Category.Update(otherItem);
            }

            protected override void RemoveItem(dravivioCategoryWorkouts thizItem)
            {
                list.Remove(thizItem);
            }
        }
    }
}
