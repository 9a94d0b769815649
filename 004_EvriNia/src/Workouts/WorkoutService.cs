/*
 * Returns a workout by id, taking it from the workout manager's loaded workouts and downloading it
 * only when none is found. Around the download, a progress message is shown and always hidden
 * again, even when the download throws. A null download result publishes an error notification
 * unless notifyError is false. Exceptions from the download pass to the caller after progress is
 * hidden.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using alroVel.Workout;
using EvriNia.Main;
using EvriNia.Properties;

namespace EvriNia.Workouts
{
    public class WorkoutService
    {
        private readonly dravivioWorkoutManager workoutManager;
        private readonly IEventAggregator messenger;
        public WorkoutService(dravivioWorkoutManager workoutManager,IEventAggregator messenger)
        {
            this.workoutManager = workoutManager;
            this.messenger = messenger;
        }

        public async Task<dravivioWorkout> GetOrDownloadWorkout(int id)
        {
            //find in workouts
            var workout = workoutManager.GetWorkoutById(id);
            //download if doesn't exist
            if (workout == null)
            {
                // May still return null when the download yields nothing.
                workout = await DownloadWorkout(id);
            }
            return workout;
        }

        private async Task<dravivioWorkout> DownloadWorkout(int id, bool notifyError = true)
        {            
            dravivioWorkout workout = null;

            messenger.PublishOnUIThread(MainProgressMessage.Show);
            // The finally block pairs every Show with a Hide, whether the download succeeds,
            // returns null or throws.
            try
            {
                workout = await workoutManager.DownloadWorkoutById(id);
            }
            finally
            {
                messenger.PublishOnUIThread(MainProgressMessage.Hide);
            }

            // Only a null result is reported here; exceptions skip this and reach the caller.
            if (workout == null && notifyError)
                messenger.PublishOnUIThread(NotificationMessage.Error(Resources.errWorkoutDownloadFailed));
            return workout;
        }
    }
}
