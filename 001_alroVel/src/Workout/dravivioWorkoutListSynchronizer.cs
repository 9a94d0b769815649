/*
 * Synchronizes a category's workout list by running a find operation for that category. On success
 * it merges the result into the list, saves it without starting another synchronization and
 * reports success; a failed operation reports failure. Synchronization counts as running while
 * opFind is set, and DeallocOperations unhooks the finish handler and clears it.
 */
using alroVel.Api;
using alroVel.Synchronization;

namespace alroVel.Workout
{
    public class dravivioWorkoutListSynchronizer : dravivioSynchronizer
    {
        dravivioApiOperationWorkoutFind opFind;
        dravivioWorkoutList overviewList;
        dravivioWorkoutFindRequest request = new dravivioWorkoutFindRequest();

        public dravivioWorkoutListSynchronizer(dravivioWorkoutList overviewList, int categoryId)
            : base(overviewList)
        {
            this.overviewList = overviewList;
            // The request carries only CategoryId; every other filter keeps its default.
            this.request = new dravivioWorkoutFindRequest()
            {
                CategoryId = categoryId
            };
        }

        protected override void DeallocOperations()
        {
            if (opFind != null)
            {
                opFind.onFinish -= opFind_onFinish;
                opFind = null;
            }
        }

        public override bool SynchronizationRunning => opFind != null;

        void opFind_onFinish(dravivioApiOperation op)
        {
            if (!op.Success)
            {
                SynchronizationFail();
                return;
            }

            // The result is read from the opFind field rather than from the op argument.
            dravivioWorkout[] workouts = opFind.Result;
            overviewList.Update(workouts);
            // Saving without synchronization persists the merged list without triggering a new
            // synchronization cycle.
            overviewList.SaveWithoutSynchronization();

            SynchronizationSucceed();
        }

        public override bool Synchronize()
        {
            // When the base refuses, no operation is created and SynchronizationRunning stays
            // false.
            if (!base.Synchronize())
            {
                return false;
            }
            opFind = new dravivioApiOperationWorkoutFind(overviewList.ListOwner, request);
            // The handler is attached before Start, so a finish event raised during Start is still
            // handled.
            opFind.onFinish += opFind_onFinish;
            opFind.Start();
            return true;
        }
    }
}
