/*
 * Swaps the request path of the shared category-list operation so the same category download runs
 * against the workout endpoint.
 */
using alroVel.Category;
using alroVel.User;

namespace alroVel.Workout
{
    public class dravivioApiOperationGetWorkoutCategories : dravivioApiOperationGetCategories
    {
        public dravivioApiOperationGetWorkoutCategories(dravivioUser loggedUser)
            : base(loggedUser) { }

        protected override string MethodUri
        {
            get { return "interval/categories"; }
        }
    }
}
