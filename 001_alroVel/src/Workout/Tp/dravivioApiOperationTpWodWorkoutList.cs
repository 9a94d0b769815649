/*
 * Lists the user's TP WOD workouts from /user/interval/tpwodlist, asking the server to include
 * unsupported ones, and turns each array element into an entry wrapping a parsed workout. Error
 * code 5010 is handled specially: it is treated as ignorable and mapped to the
 * not-authorized-for-remote-API exception, while other codes go to the base.
 */
using alroVel.Api;
using alroVel.User;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace alroVel.Workout.Tp
{
    public class dravivioApiOperationTpWodWorkoutList : dravivioApiOperation<List<dravivioTpWodWorkout>>
    {
        public dravivioApiOperationTpWodWorkoutList(dravivioUser loggedUser)
            : base(loggedUser)
        {
        }

        protected override string MethodUri
        {
            get
            {
                return "/user/interval/tpwodlist";
            }
        }

        protected override void SetUpParameters()
        {
            parameters.Add(new QueryParameter("include_unsupported", "1"));
        }

        protected override List<dravivioTpWodWorkout> ParseResultArray(JArray jsonArray)
        {
            return dravivioJsonConvertor.ParseList<dravivioTpWodWorkout>(jsonArray, ParseWorkout);
        }

        /// <summary>
        /// Takes the workout from the nested interval object and the id, completed flag and ftp_tp
        /// value from the outer object; an interval that is missing or not an object reaches the
        /// factory as null through the as cast.
        /// </summary>
        private dravivioTpWodWorkout ParseWorkout(JObject json)
        {
            dravivioTpWodWorkout w = new dravivioTpWodWorkout();
            JObject wObject = json["interval"] as JObject;

            w.Workout = dravivioWorkoutFactory.CreateWorkoutFromApiResult(wObject);
            w.Id = dravivioJsonConvertor.GetLong(json, "id", 0);
            w.IsCompleted = dravivioJsonConvertor.GetBool(json, "completed", false);
            w.FTP = dravivioJsonConvertor.GetInt(json, "ftp_tp", 0);

            return w;
        }

        /// <summary>
        /// Ignorable when the base says so or the code is 5010; any other code is not ignored.
        /// </summary>
        public override bool IsErrorIgnored()
        {
            if (base.IsErrorIgnored())
            {
                return true;
            }

            if (ErrorCode == 5010)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Uses the same code 5010 as IsErrorIgnored; changing one without the other would split
        /// how that error is handled.
        /// </summary>
        protected override dravivioApiException GetSpecificException()
        {
            if (ErrorCode == 5010)
            {
                return new dravivioApiNotAuthorizedForRemoteApiException(this.Error);
            }
            else
            {
                return base.GetSpecificException();
            }
        }
    }
}
