/*
 * Right-bar view model whose StartWorkout publishes a StartWorkoutMessage, which
 * PretrainingViewModel handles to begin training.
 */
using Caliburn.Micro;
using EvriNia.Training;

namespace EvriNia.Workouts
{
    public class PretrainingRightBarViewModel : PretrainingRightBarViewModelBase
    {
        public PretrainingRightBarViewModel() : base()
        {
        }
        public void StartWorkout()
        {
            _messenger.PublishOnUIThread(new StartWorkoutMessage());
        }
    }
}
