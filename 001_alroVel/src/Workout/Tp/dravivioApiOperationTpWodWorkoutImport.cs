/*
 * Asks the server to import one TP WOD, sending its id as wodid to /user/interval/tpwodimport, and
 * builds a workout from the reply.
 */
using alroVel.Api;
using alroVel.User;
using Newtonsoft.Json.Linq;

namespace alroVel.Workout.Tp
{
    public class dravivioApiOperationTpWodWorkoutImport : dravivioApiOperation<dravivioWorkout>
    {
        private long id;

        public dravivioApiOperationTpWodWorkoutImport(dravivioUser loggedUser, long id)
            : base(loggedUser)
        {
            this.id = id;
        }

        protected override string MethodUri
        {
            get
            {
                return "/user/interval/tpwodimport";
            }
        }

        protected override void SetUpParameters()
        {
            parameters.Add(new QueryParameter("wodid", id.ToString()));
        }

        protected override dravivioWorkout ParseResult(JObject json)
        {
            // A missing interval key casts to null and reaches the factory as null, while a
            // non-object value makes the cast throw.
            return dravivioWorkoutFactory.CreateWorkoutFromApiResult((JObject)json["interval"]);
        }
    }
}
