/*
 * Keeps a workout list in step with a synchronizable collection that a derived class assigns to
 * _managerList before DoLoad runs. DoLoad subscribes to the collection's finished event, lets the
 * base load fill _all through LoadWorkouts, and shows progress while the list is empty. It then
 * starts synchronization. When synchronization finishes, progress is hidden once and, on success,
 * the list is reloaded and the last filter reapplied. DoUnload removes the subscription.
 */
using Caliburn.Micro;
using alroVel.Synchronization;
using System.Linq;

namespace EvriNia.Workouts
{
    public abstract class SynchronizedWorkoutsViewModel : WorkoutsViewModel
    {
        /// <summary>
        /// Set the first time progress is hidden, so later finish events or calls leave the
        /// progress state alone.
        /// </summary>
        private bool _synchronized;
        protected dravivioSynchronizableCollection<alroVel.Workout.dravivioWorkout> _managerList;
        protected override void DoLoad()
        {
            _managerList.SynchronizationFinished += SynchronizationFinished;

            base.DoLoad();
            if (_all == null || _all.Length == 0)
                ProgressVisible(true);
            // When Synchronize returns false, progress is hidden here instead of in the finished
            // handler.
            if(!_managerList.Synchronize())
                HideProgressOnSynchronized();
        }

        protected override void DoUnload()
        {
            _managerList.SynchronizationFinished -= SynchronizationFinished;
            base.DoUnload();
        }

        private void SynchronizationFinished(dravivioISynchronizable syncObject, bool success)
        {
            HideProgressOnSynchronized();
            if (!success)
                return;

            //load workouts                               
            LoadWorkouts();
            
            //filter
            if(lastFilterMessage != null)
                Handle(lastFilterMessage);
        }

        private void HideProgressOnSynchronized()
        {
            if (_synchronized)
                return;
            _synchronized = true;
            ProgressVisible(false);
        }

        protected override void LoadWorkouts()
        {
            // Snapshots the collection into _all and filters it with the last filter, or with
            // FilterWorkoutsMessage.All before any filter has arrived.
            _all = _managerList.ToArray();                          
            Handle(lastFilterMessage ?? FilterWorkoutsMessage.All);
        }
    }
}
