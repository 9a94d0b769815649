/*
 * Marks or unmarks a workout as a favourite through a single endpoint. The HTTP verb carries the
 * direction, and the reply is read as a boolean.
 */
using alroVel.Api;
using alroVel.User;
using Newtonsoft.Json.Linq;
using System.Net.Http;

namespace alroVel.Workout
{
    public class dravivioApiOperationFavouriteWorkout : dravivioApiOperation<bool>
    {
        /// <summary>
        /// The aliases share values with the two base members: Favourite equals Add, and
        /// NotFavourite and Delete both equal Remove.
        /// </summary>
        public enum dravivioApiOperationFavouriteWorkoutType
        {
            Add,
            Remove,
            Favourite = Add,
            NotFavourite = Remove,
            Delete = Remove
        }

        private dravivioApiOperationFavouriteWorkoutType type = dravivioApiOperationFavouriteWorkoutType.Add;
        private int workoutId;

        public dravivioApiOperationFavouriteWorkout(dravivioUser loggedUser, int workoutId, dravivioApiOperationFavouriteWorkoutType type) : base(loggedUser)
        {
            this.workoutId = workoutId;
            this.type = type;
        }

        protected override HttpMethod HttpMethod
        {
            get 
            { 
                // Because of the aliases, Favourite also sends POST. Remove, NotFavourite and
                // Delete all send DELETE to the same URI.
                if (type == dravivioApiOperationFavouriteWorkoutType.Add)
                {
                    return HttpMethod.Post; 
                }
                else
                {
                    return HttpMethod.Delete; 
                }
            }
        }


        protected override string MethodUri
        {
            get { return "/interval/link"; }
        }

        protected override void SetUpParameters()
        {
            parameters.Add(new dravivioApiOAuthBase.QueryParameter("intervalid", workoutId.ToString()));
        }

        protected override bool ParseResult(JToken json)
        {
            // A null key is passed, so the reply token itself is read as the boolean, with false
            // as the fallback.
            return dravivioJsonConvertor.GetBool(json, null, false);
        }
    }
}
