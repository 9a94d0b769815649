/*
 * Reuses the generic category download and overrides only the path, so parameters and parsing come
 * from the base operation.
 */
using alroVel.Category;
using alroVel.User;

namespace alroVel.Route
{
    public class dravivioApiOperationGetRouteCategories : dravivioApiOperationGetCategories
    {
        public dravivioApiOperationGetRouteCategories(dravivioUser loggedUser)
            : base(loggedUser)
        {
        }

        protected override string MethodUri
        {
            get { return "route/categories"; }
        }
    }
}
