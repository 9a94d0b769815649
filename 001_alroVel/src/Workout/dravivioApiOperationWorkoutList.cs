/*
 * Searches the server's workout list with optional filters and returns the matches as an array.
 * SetUpParameters adds a query parameter only for filters that are set, then always caps the reply
 * size. ParseResultArray turns each returned object into a workout through the factory.
 */
using alroVel.Api;
using alroVel.User;
using Newtonsoft.Json.Linq;

namespace alroVel.Workout
{
    public class dravivioApiOperationWorkoutFind : dravivioApiOperation<dravivioWorkout[]>
    {
        dravivioWorkoutFindRequest request;

        public dravivioApiOperationWorkoutFind(dravivioUser loggedUser, dravivioWorkoutFindRequest request)
            : base(loggedUser)
        {
            this.request = request;
        }

        protected override void SetUpParameters()
        {
            // Zero or a negative id means no category filter.
            if (request.CategoryId > 0)
            {
                parameters.Add(new dravivioApiOAuthBase.QueryParameter("category", request.CategoryId.ToString()));
            }

            if (!string.IsNullOrEmpty(request.Name))
            {
                parameters.Add(new dravivioApiOAuthBase.QueryParameter("name", request.Name));
            }

            if (request.Video)
            {
                parameters.Add(new dravivioApiOAuthBase.QueryParameter("video", "1"));
            }

            // The duration and TSS bounds are only sent when positive. The "0" format writes them
            // without decimal places, rounding any fraction.
            if (request.DurationFrom > 0)
            {
                parameters.Add(new dravivioApiOAuthBase.QueryParameter("durationfrom", request.DurationFrom.ToString("0")));
            }

            if (request.DurationTo > 0)
            {
                parameters.Add(new dravivioApiOAuthBase.QueryParameter("durationto", request.DurationTo.ToString("0")));
            }

            if (request.TSSFrom > 0)
            {
                parameters.Add(new dravivioApiOAuthBase.QueryParameter("tssfrom", request.TSSFrom.ToString("0")));
            }

            if (request.TSSTo > 0)
            {
                parameters.Add(new dravivioApiOAuthBase.QueryParameter("tssto", request.TSSTo.ToString("0")));
            }

            // All means no type filter. Any other value is sent as its integer enum value.
            if (request.WorkoutType != dravivioWorkoutType.All)
            {
                parameters.Add(new dravivioApiOAuthBase.QueryParameter("intervaltypeid", ((int)request.WorkoutType).ToString()));
            }

            // Only null is skipped here, so an empty owner name is still sent.
            if (request.CreatorUserName != null)
            {
                parameters.Add(new dravivioApiOAuthBase.QueryParameter("owner", request.CreatorUserName));
            }

            // Ratings of 1 or less send no filter, so asking for rating 1 gives the same query as
            // no rating.
            if (request.Rating > 1)
            {
                parameters.Add(new dravivioApiOAuthBase.QueryParameter("rating", request.Rating.ToString()));
            }

            // Every search asks for at most 100 workouts, so larger result sets come back
            // truncated to that limit.
            parameters.Add(new dravivioApiOAuthBase.QueryParameter("limit", 100.ToString()));
        }

        protected override dravivioWorkout[] ParseResultArray(JArray jsonArray)
        {
            var retval = new System.Collections.Generic.List<dravivioWorkout>();

            // The foreach casts each element to JObject, so the reply array must contain only
            // objects. Workouts the factory returns as null are dropped.
            foreach (JObject jItem in jsonArray)
            {
                dravivioWorkout item = dravivioWorkoutFactory.CreateWorkoutFromApiResult(jItem);
                if (item != null)
                {
                    retval.Add(item);
                }
            }

            return retval.ToArray();
        }

        protected override string MethodUri
        {
            get { return "/interval/list"; }
        }
    }
}
