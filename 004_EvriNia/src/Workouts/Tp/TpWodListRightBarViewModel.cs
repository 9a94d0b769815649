/*
 * Publishes a StartWorkoutMessage on the UI thread through the inherited messenger when the view
 * calls StartWorkout.
 */
using Caliburn.Micro;

using EvriNia.Training;

namespace EvriNia.Workouts.Tp
{
    public class TpWodListRightBarViewModel : PretrainingRightBarViewModelBase
    {        
        public TpWodListRightBarViewModel() : base()
        {
        }
        
        public void StartWorkout()
        {
            _messenger.PublishOnUIThread(new StartWorkoutMessage());
        }
    }
}
