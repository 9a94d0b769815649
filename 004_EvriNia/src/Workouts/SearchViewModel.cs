/*
 * Runs workout searches through the inherited manager and shows the results. StartSearch shows the
 * main progress indicator and begins a find, whose completion arrives through the
 * WorkoutFindFinished event. The handler hides the indicator, sorts the results by rating from
 * highest down, keeps at most 100, posts an info notification and assigns Workouts. Each later
 * StartSearchMessage repeats the search, and DoUnsubscribe detaches the handler.
 */
using Caliburn.Micro;
using alroVel.Workout;
using System.Linq;
using EvriNia.Controls;
using EvriNia.Main;
using EvriNia.Workouts;

namespace EvriNia.Workouts
{
    public class SearchViewModel : WorkoutsViewModel, IHandle<StartSearchMessage>
    {
        public SearchViewModel(dravivioWorkoutFindRequest request)
        {
            // Hooked before StartSearch, so a find that completes quickly still reaches the
            // handler.
            _manager.WorkoutFindFinished += new dravivioWorkoutManager.dravivioWorkoutManagerAction(manager_WorkoutFindFinished);
            StartSearch(request);
        }

        void manager_WorkoutFindFinished(dravivioWorkoutManager manager)
        {
            _messenger.PublishOnUIThread(MainProgressMessage.Hide);
            var result = manager.FindResult;
            // A null result reports zero found and leaves the current Workouts unchanged.
            if(result == null)
            {
                Notify(string.Format(Resources.txtFoundWorkouts, 0));
                return;
            }
            result = result
                .OrderByDescending(w => w.Rating)
                .ToArray();
            // With 250 results, the top 100 by rating are kept and the "lot" message shows 100.
            if(result.Length > 100)
            {
                result = result.Take(100).ToArray();
                Notify(string.Format(Resources.txtFoundLotWorkouts, 100));
            }
            else
            {
                Notify(string.Format(Resources.txtFoundWorkouts, result.Length));
            }
            Workouts = result;
        }

        private void StartSearch(dravivioWorkoutFindRequest request)
        {
            _messenger.PublishOnUIThread(MainProgressMessage.Show);
            _manager.BeginFind(request);
        }

        private void Notify(string message)
        {
            _messenger.PublishOnUIThread(NotificationMessage.Info(message, this, false));
        }

        public void Handle(StartSearchMessage message)
        {
            StartSearch(message.Request);
        }

        protected override void DoUnsubscribe()
        {
            base.DoUnsubscribe();
            // Removal with a new delegate works because delegates compare equal by target and
            // method.
            _manager.WorkoutFindFinished -= new dravivioWorkoutManager.dravivioWorkoutManagerAction(manager_WorkoutFindFinished);
        }

        public void GoBack()
        {
            _messenger.PublishOnUIThread(new MainNavigateMessage(new CategoriesView()));
        }
    }
}
