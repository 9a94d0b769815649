using alroVel.Api;
using alroVel.Synchronization;
using alroVel.User;
using System;
using System.Collections.Generic;
using System.Linq;

namespace alroVel.Workout
{
    /// <summary>
    /// Workout list for one category that resynchronizes every two hours through a
    /// dravivioWorkoutListSynchronizer. Every added workout is routed through the shared workout
    /// cache, so the list and the cache hold the same instance. GetById is a null-tolerant lookup
    /// on any synchronizable workout collection.
    /// </summary>
    public class dravivioWorkoutList : dravivioSynchronizableCollection<dravivioWorkout>
    {
        static readonly TimeSpan SYNC_PERIOD = TimeSpan.FromHours(2);

        dravivioWorkoutCache workoutCache;

        public dravivioWorkoutList(dravivioUser owner, int categoryId, dravivioWorkoutCache workoutCache)
            : base(owner)
        {
            this.workoutCache = workoutCache;
            _synchronizer = new dravivioWorkoutListSynchronizer(this, categoryId);
        }

        public override TimeSpan SynchronizationPeriod => SYNC_PERIOD;

        public override void Add(dravivioWorkout item)
        {
            //chceme mit v cache vzdy tu instanci ktore ta cache spravuje
            item = workoutCache.AddOrUpdate(item);
            base.Add(item);
        }

        /// <summary>
        /// When the cache yields null, nothing is added and null is returned.
        /// </summary>
        public dravivioWorkout AddFromCache(int id)
        {
            dravivioWorkout w = workoutCache[id];
            if (w != null) Add(w);
            return w;
        }

        public void Update(IEnumerable<dravivioWorkout> downloaded)
        {
            // Matches downloaded workouts by Id and merges each match with UpdateFromObject,
            // leaving the rest to the base Update.
            Update(downloaded, w => w.Id, (w, d) => w.UpdateFromObject(d));
        }
    }

    public static class dravivioWorkoutListExtensions
    {
        /// <summary>
        /// A null collection returns null. Otherwise this is a linear search that returns the first
        /// match.
        /// </summary>
        public static dravivioWorkout GetById(this dravivioSynchronizableCollection<dravivioWorkout> thiz, int id)
        {
            if (thiz == null)
            {
                return null;
            }
            return thiz.FirstOrDefault(w => w.Id == id);
        }
    }
}
