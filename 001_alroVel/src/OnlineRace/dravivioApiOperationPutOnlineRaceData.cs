/*
 * Sends the local rider's current race values to the server as a PUT request, with every value as
 * a query parameter, and parses the list of riders in the reply. The race-finished error code is
 * handled in two ways: it is reported as ignored, and it is mapped to a dedicated exception type.
 * The online race training builds this operation with the local rider's record both on its
 * periodic updates and when it confirms the end of a race.
 */
using System.Collections.Generic;
using alroVel.Api;
using alroVel.User;
using Newtonsoft.Json.Linq;
using System.Net.Http;

namespace alroVel.OnlineRace
{
    public class dravivioApiOperationPutOnlineRaceData : dravivioApiOperation<List<dravivioOnlineRider>>
    {
        /// <summary>
        /// Server error code for a race that has already finished; it is checked in both
        /// IsErrorIgnored and GetSpecificException.
        /// </summary>
        private const int ERROR_CODE_RACE_FINISHED = 4061;

        private int _id;
        private dravivioOnlineRider _rider;

        public dravivioApiOperationPutOnlineRaceData(dravivioUser loggedUser, int id, dravivioOnlineRider rider): base(loggedUser)
        {
            this._id = id;
            this._rider = rider;
        }

        protected override HttpMethod HttpMethod
        {
            get
            {
                return HttpMethod.Put;
            }
        }

        protected override string MethodUri
        {
            get { return "/ride/racedata"; }
        }

        protected override void SetUpParameters()
        {
            // The race is sent as "id" and the rider's user id as "gid"; the status field below
            // uses its own enum converter instead of the generic formatter.
            parameters.Add(new QueryParameter("id", dravivioJsonConvertor.Format(this._id)));
            parameters.Add(new QueryParameter("gid", dravivioJsonConvertor.Format(this._rider.UserId)));
            parameters.Add(new QueryParameter("power", dravivioJsonConvertor.Format(this._rider.Power)));
            parameters.Add(new QueryParameter("heartrate", dravivioJsonConvertor.Format(this._rider.HeartRate)));
            parameters.Add(new QueryParameter("cadence", dravivioJsonConvertor.Format(this._rider.Cadence)));
            parameters.Add(new QueryParameter("speed", dravivioJsonConvertor.Format(this._rider.Speed)));
            parameters.Add(new QueryParameter("distance", dravivioJsonConvertor.Format(this._rider.Distance)));
            parameters.Add(new QueryParameter("status", dravivioOnlineRiderStatusConverter.ToJsonString(this._rider.Status)));
            parameters.Add(new QueryParameter("ridetime", dravivioJsonConvertor.Format(this._rider.RideTime)));
        }

        protected override List<dravivioOnlineRider> ParseResult(JObject json)
        {
            // The "as JArray" cast gives null when "riders" is missing or is not an array, and
            // that null is passed on to ParseList.
            return dravivioJsonConvertor.ParseList(json["riders"] as JArray, (dravivioOnlineRaceFactory.ParseRider));
        }

        public override bool IsErrorIgnored()
        {
            // Returns true for every error the base class ignores and, in addition, for the
            // race-finished code.
            if (base.IsErrorIgnored()) return true;
            if (ErrorCode == ERROR_CODE_RACE_FINISHED) return true;
            return false;
        }

        protected override dravivioApiException GetSpecificException()
        {
            // The race-finished code becomes a dravivioApiRaceFinishedException that carries the
            // base Error; RefreshRidersData in the net race catches this type to end the training.
            if (ErrorCode == ERROR_CODE_RACE_FINISHED)
            {
                return new dravivioApiRaceFinishedException(base.Error);
            }
            return base.GetSpecificException();
        }

    }
}
