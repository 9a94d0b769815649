/*
 * Fetches one workout by id and builds it with the shared workout factory.
 */
using alroVel.Api;
using alroVel.User;
using Newtonsoft.Json.Linq;

namespace alroVel.Workout
{
    public class dravivioApiOperationWorkoutGetDetail : dravivioApiOperation<dravivioWorkout>
    {
        /// <summary>
        /// The -1 default is always replaced by the constructor argument.
        /// </summary>
        int workoutID = -1;

        public dravivioApiOperationWorkoutGetDetail(dravivioUser loggedUser, int workoutID) : base(loggedUser) 
        {
            this.workoutID = workoutID;
        }

        /// <summary>
        /// HttpMethod is not overridden, so the base operation's default verb applies.
        /// </summary>
        protected override void SetUpParameters()
        {
            parameters.Add(new dravivioApiOAuthBase.QueryParameter("intervalid", workoutID.ToString()));
        }

        protected override dravivioWorkout ParseResult(JObject json)
        {
            return dravivioWorkoutFactory.CreateWorkoutFromApiResult(json);
        }

        protected override string MethodUri
        {
            get { return "/interval/detail"; }
        }
    }
}
