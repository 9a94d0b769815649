/*
 * Uploads a workout file to the server and turns the reply into an import result. The reply says
 * whether the workout is new and carries the workout itself.
 */
using alroVel.Api;
using alroVel.IO;
using alroVel.User;
using log4net;
using Newtonsoft.Json.Linq;
using System.Net.Http;

namespace alroVel.Workout
{
    public class dravivioApiOperationImportWorkout : dravivioApiOperation<dravivioWorkoutImportResult>
    {
        private dravivioWorkoutImportRequest request = null;

        public dravivioApiOperationImportWorkout(dravivioUser loggedUser, dravivioWorkoutImportRequest request)
            : base(loggedUser)
        {
            this.request = request;
        }

        protected override string MethodUri
        {
            get { return "/interval/import"; }
        }

        protected override HttpMethod HttpMethod
        {
            get { return HttpMethod.Post; } // possibly of big size, need to make a POST method
        }

        protected override void SetUpParameters()
        {
            // The whole file body goes into one request parameter, which is why HttpMethod is
            // overridden to POST.
            string content = request.Content.ToBase64GzipString();
            parameters.Add(new dravivioApiOAuthBase.QueryParameter("file", content));
            parameters.Add(new dravivioApiOAuthBase.QueryParameter("filename", request.FileName));
            // The reference is dropped once its content is in the parameter list. A second call to
            // SetUpParameters on the same instance would therefore fail on a null request.
            request = null;
        }

        protected override dravivioWorkoutImportResult ParseResult(JObject json)
        {
            dravivioWorkoutImportResult result = new dravivioWorkoutImportResult();

            result.IsNew = dravivioJsonConvertor.GetBool(json, "isnew", false);

            // A reply without an "interval" object fails the precondition check instead of
            // producing a result with no workout.
            JObject rideJson = json["interval"] as JObject;
            Preconditions.CheckNotNull(rideJson, "no interval");
            result.Workout = dravivioWorkoutFactory.CreateWorkoutFromApiResult(rideJson);

            return result;
        }
    }
}
