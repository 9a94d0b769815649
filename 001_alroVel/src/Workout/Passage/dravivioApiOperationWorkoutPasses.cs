/*
 * Fetches the passes of one workout from /interval/passes and turns the JSON array into pass
 * objects. SetUpParameters sends the logged user's id and the workout id as intervalid and asks
 * for date order, newest first, and ParseResultArray maps each array element field by field. A
 * positive limit is both sent to the server and enforced again while parsing, while zero or a
 * negative value sends no limit.
 */
using alroVel.Api;
using alroVel.User;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace alroVel.Workout.Passage
{
    public class dravivioApiOperationWorkoutPasses:dravivioApiOperation<dravivioWorkoutPass[]>
    {
        private int _workoutId;
        private int _limit;

        public dravivioApiOperationWorkoutPasses(dravivioUser loggedUser, int workoutID, int limit)
            : base(loggedUser)
        {
            _workoutId = workoutID;
            _limit = limit;
        }

        protected override void SetUpParameters()
        {
            parameters.Add(new QueryParameter("userid", LoggedUser.Id.ToString()));
            parameters.Add(new QueryParameter("intervalid", _workoutId.ToString()));
            parameters.Add(new QueryParameter("orderby", "date"));
            parameters.Add(new QueryParameter("orderdir", "desc"));
            if (_limit > 0)
            {
                parameters.Add(new QueryParameter("limit", _limit.ToString()));
            }
        }

        protected override dravivioWorkoutPass[] ParseResultArray(JArray jsonArray)
        {
            List<dravivioWorkoutPass> passes = new List<dravivioWorkoutPass>();

            // The foreach casts each element to JObject, so an element that is not an object makes
            // the cast throw.
            foreach (JObject jPass in jsonArray)
            {
                dravivioWorkoutPass pass = new dravivioWorkoutPass();

                // Missing numeric fields get the zero passed as default and missing strings get
                // null.
                pass.ActivityID = dravivioJsonConvertor.GetInt(jPass, "workoutid", 0);
                pass.UserID = dravivioJsonConvertor.GetInt(jPass, "userid", 0);
                pass.UserName = dravivioJsonConvertor.GetString(jPass, "nickname", null);
                pass.Work = dravivioJsonConvertor.GetInt(jPass, "work", 0);
                pass.UserAvatarURL = dravivioJsonConvertor.GetString(jPass, "useravatar", null);

                pass.TSS = dravivioJsonConvertor.GetFloat(jPass, "tss", 0.0f);
                pass.PowerAverage = dravivioJsonConvertor.GetFloat(jPass, "poweravg", 0.0f);
                pass.PowerMax = dravivioJsonConvertor.GetFloat(jPass, "powermax", 0.0f);
                pass.PowerMin = dravivioJsonConvertor.GetFloat(jPass, "powermin", 0.0f);
                pass.IF = dravivioJsonConvertor.GetFloat(jPass, "if", 0.0f);
                // Duration arrives as whole seconds; for example, 3725 becomes 1 hour 2 minutes 5
                // seconds.
                pass.Duration = TimeSpan.FromSeconds(
                    dravivioJsonConvertor.GetInt(jPass, "duration", 0));

                pass.DeviceName = dravivioJsonConvertor.GetString(jPass, "device", null);

                pass.Date = dravivioJsonConvertor.GetDate(jPass, "date");

                pass.CountryCode = dravivioJsonConvertor.GetString(jPass, "usercountryid", null);

                passes.Add(pass);

                // Stops at the limit even if the server sent more: with a limit of 5 and 8
                // elements, only the first 5 are returned.
                if (_limit > 0 && passes.Count >= _limit)
                {
                    break;
                }
            }

            // An empty array gives an empty, non-null result.
            return passes.ToArray();
        }

        protected override string MethodUri
        {
            get
            {
                return "/interval/passes";
            }
        }
    }
}
