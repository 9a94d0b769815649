/*
 * Fetches one challenge's full detail from "/challenges/detail" and turns the returned JSON object
 * into a dravivioChallenge. The overrides supply the endpoint, the query parameters and the
 * parsing for the inherited dravivioApiOperation. ParseResult fills a dravivioChallengeInfo first.
 * It then fills the friends, segments, recommendations and results arrays, ranks the results, and
 * finally attaches the user's own result and position. Friend IDs and segment infos are written
 * both into the info and into the challenge, at matching indexes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using alroVel.Api;
using alroVel.User;

namespace alroVel.Challenge
{
    public class dravivioApiOperationChallengeDetail : dravivioApiOperation<dravivioChallenge>
    {
        /// <summary>
        /// Challenge id given at construction; it is sent as the challengeid query parameter.
        /// </summary>
        private int _id;

        public dravivioApiOperationChallengeDetail(dravivioUser loggedUser, int id)
            : base(loggedUser)
        {
            _id = id;
        }

        protected override string MethodUri
        {

            get { return "/challenges/detail"; }
        }

        protected override void SetUpParameters()
        {
            parameters.Add(new QueryParameter("challengeid", _id.ToString()));
            // Asks for all results; ParseResult reads the results array whatever is returned.
            parameters.Add(new QueryParameter("includeresults", "all"));
        }

        protected override dravivioChallenge ParseResult(Newtonsoft.Json.Linq.JObject json)
        {
            dravivioChallenge retval = new dravivioChallenge();
            dravivioChallengeInfo info = new dravivioChallengeInfo();
            info.ID = dravivioJsonConvertor.GetInt(json, "id", 0);
            info.Closed = dravivioJsonConvertor.GetBool(json, "closed", false);
            info.DateFrom = dravivioJsonConvertor.GetDateTime(json, "datefrom", default(DateTime), true);
            info.DateTo = dravivioJsonConvertor.GetDateTime(json, "dateto", default(DateTime), true);
            info.Description = dravivioJsonConvertor.GetString(json, "description", null);
            info.DetailURL = dravivioJsonConvertor.GetString(json, "url", null);
            info.IsCompleted = dravivioJsonConvertor.GetBool(json, "iscompleted", false);
            info.IsSigned = dravivioJsonConvertor.GetBool(json, "issigned", false);
            info.LogoURL = dravivioJsonConvertor.GetString(json, "logo", null);
            info.RacersCount = dravivioJsonConvertor.GetInt(json, "racerscount", 0);
            info.RulesDescription = dravivioJsonConvertor.GetString(json, "challengerules", null);
            info.ShortDescription = dravivioJsonConvertor.GetString(json, "descshort", null);
            // The status is lowered and trimmed before matching, so " ACTUAL " becomes "actual".
            // Any value other than planned or actual is treated as finished.
            string text = dravivioJsonConvertor.GetString(json, "status", null).ToLower().Trim();
            if (text == "planned")
                info.Status = dravivioChallengeStatus.planned;
            else if (text == "actual")
                info.Status = dravivioChallengeStatus.actual;
            else
                info.Status = dravivioChallengeStatus.finished;
            info.Title = dravivioJsonConvertor.GetString(json, "title", null);
            // The typeid number is cast straight to the enum, so a missing key gives the enum
            // value 0.
            info.Type = (dravivioChallengeType)dravivioJsonConvertor.GetInt(json, "typeid", 0);
            // parse friends
            Newtonsoft.Json.Linq.JArray friends = (Newtonsoft.Json.Linq.JArray)json["friends"];
            // FriendsIDs and Friends are sized from the same array, so index i in both refers to
            // the same friend.
            info.FriendsIDs = new int[friends.Count];
            retval.Friends = new dravivioChallengeFriendInfo[friends.Count];
            for (int i = 0; i < friends.Count; i++)
            {
                Newtonsoft.Json.Linq.JObject jFriend = (Newtonsoft.Json.Linq.JObject)friends[i];
                dravivioChallengeFriendInfo inffriend = new dravivioChallengeFriendInfo();
                inffriend.UserID = dravivioJsonConvertor.GetInt(jFriend, "userid", 0);
                info.FriendsIDs[i] = inffriend.UserID;
                inffriend.UserName = dravivioJsonConvertor.GetString(jFriend, "username", null);
                inffriend.AvatarURL = dravivioJsonConvertor.GetString(jFriend, "avatar", null);
                inffriend.CareerLevelName = dravivioUserFactory.GetCareerName(jFriend["careerlevel"]);
                inffriend.IsInvited = dravivioJsonConvertor.GetBool(jFriend, "invited", false);
                inffriend.IsSigned = dravivioJsonConvertor.GetBool(jFriend, "signed", false);
                retval.Friends[i] = inffriend;
            }
            // parse segments
            Newtonsoft.Json.Linq.JObject jsonSegments = (Newtonsoft.Json.Linq.JObject)json["segments"];
            // Segments arrive as a JSON object, not an array. Its property count sizes both
            // arrays, the keys are ignored, and the values are read in property order.
            info.Segments = new dravivioChallengeSegmentInfo[jsonSegments.Count];
            retval.Segments = new dravivioChallengeSegment[jsonSegments.Count];
            int index = 0;
            foreach (var pair in jsonSegments)
            {
                Newtonsoft.Json.Linq.JObject jsonSegment = (Newtonsoft.Json.Linq.JObject)pair.Value;
                dravivioChallengeSegment segment = new dravivioChallengeSegment();
                // The same segmentInfo instance is stored in info.Segments and in segment.Info, so
                // a change made through one is seen through the other.
                dravivioChallengeSegmentInfo segmentInfo = dravivioChallengeFactory.ParseSegmentInfo(jsonSegment);
                info.Segments[index] = segmentInfo;
                segment.Info = segmentInfo;
                // The route info is optional. The as cast yields null when the key is missing or
                // is not an object, and Route then stays unset.
                Newtonsoft.Json.Linq.JObject jsonRoute = jsonSegment["routeinfo"] as Newtonsoft.Json.Linq.JObject;
                if (jsonRoute != null)
                    segment.Route = alroVel.Route.dravivioRouteFactory.CreateRouteOverviewFromApiResult(jsonRoute);
                retval.Segments[index] = segment;
                index++;
            };
            // parse recommendations
            retval.Info = info;
            // The Id setter on dravivioSynchronizationIdObject throws once an Id is set. Here the
            // challenge is freshly created, so this first assignment succeeds.
            retval.Id = info.ID;
            Newtonsoft.Json.Linq.JArray jsonRecomendations = (Newtonsoft.Json.Linq.JArray)json["recommendations"];
            retval.Recommendations = new dravivioChallengeRecommendation[jsonRecomendations.Count];

            for (int i = 0; i < jsonRecomendations.Count; i++)
            {
                dravivioChallengeRecommendation recommend = new dravivioChallengeRecommendation();
                Newtonsoft.Json.Linq.JObject jsonRecomend = (Newtonsoft.Json.Linq.JObject)jsonRecomendations[i];
                // The type is compared case-insensitively after trimming; "route" gives Route and
                // every other value gives Workout.
                if (dravivioJsonConvertor.GetString(jsonRecomend, "type", null).ToLower().Trim() == "route")
                    recommend.Type = dravivioChallengeRecommendationType.Route;
                else
                    recommend.Type = dravivioChallengeRecommendationType.Workout;
                recommend.ObjectID = dravivioJsonConvertor.GetInt(jsonRecomend, "objectid", 0);
                recommend.Title = dravivioJsonConvertor.GetString(jsonRecomend, "title", null);
                // intervaltype and countrycode are read only when their keys exist; otherwise
                // WorkoutType and RouteCountryCode keep their defaults.
                if (jsonRecomend["intervaltype"] != null)
                    recommend.WorkoutType = dravivioJsonConvertor.GetString(jsonRecomend, "intervaltype", null);
                if (jsonRecomend["countrycode"] != null)
                    recommend.RouteCountryCode = dravivioJsonConvertor.GetString(jsonRecomend, "countrycode", null);
                recommend.VideoScreenURL = dravivioJsonConvertor.GetString(jsonRecomend, "videoscreen", null);
                recommend.IsFinished = dravivioJsonConvertor.GetBool(jsonRecomend, "isfinished", false);
                retval.Recommendations[i] = recommend;
            }
            // parse results
            Newtonsoft.Json.Linq.JArray jsonResults = (Newtonsoft.Json.Linq.JArray)json["results"];
            retval.Results = new dravivioChallengeResult[jsonResults.Count];

            for (int i = 0; i < jsonResults.Count; i++)
                retval.Results[i] = ParseChallengeResult((Newtonsoft.Json.Linq.JObject)jsonResults[i]);

            // order results and give them rank
            List<dravivioChallengeResult> challengeRank = new List<dravivioChallengeResult>(
                retval.Results.OrderByDescending(ch => ch.RankSegments).ThenBy(ch => ch.Ranking)
                );
            // The results are sorted by RankSegments descending, with ties broken by Ranking
            // ascending, and each result gets its 1-based place. For example, A(3 segments, rank
            // 5), B(3, 2) and C(4, 9) give C=1, B=2, A=3.
            foreach (dravivioChallengeResult ch in retval.Results)
                ch.ChallengeRank = challengeRank.IndexOf(ch) + 1;

            // parse my result
            if (json["myresults"] != null && json["myresults"] is Newtonsoft.Json.Linq.JObject)
            {
                Newtonsoft.Json.Linq.JObject jsonMyResult = (Newtonsoft.Json.Linq.JObject)json["myresults"];
                retval.MyResult = ParseChallengeResult(jsonMyResult);
            }
            else
                retval.MyResult = null;
            // myposition defaults to 0. When myresults is present, its ChallengeRank is set to
            // this server position rather than to a rank computed above.
            retval.MyPosition = dravivioJsonConvertor.GetInt(json, "myposition", 0);
            if (retval.MyResult != null)
                retval.MyResult.ChallengeRank = retval.MyPosition;
            return retval;
        }

        /// <summary>
        /// Shared by each entry of the results array and by myresults, so both carry the same
        /// fields and segment breakdown.
        /// </summary>
        private dravivioChallengeResult ParseChallengeResult(Newtonsoft.Json.Linq.JObject jsonResult)
        {
            dravivioChallengeResult result = new dravivioChallengeResult();
            result.UserID = dravivioJsonConvertor.GetInt(jsonResult, "userid", 0);
            result.UserName = dravivioJsonConvertor.GetString(jsonResult, "username", null);
            string gender = dravivioJsonConvertor.GetString(jsonResult, "gender", null).ToLower().Trim();
            // Only "male", matched case-insensitively after trimming, gives Male; any other value
            // gives Female.
            result.Gender = (gender == "male") ? dravivioUser.dravivioUserGender.Male : dravivioUser.dravivioUserGender.Female;
            result.AvatarURL = dravivioJsonConvertor.GetString(jsonResult, "avatarurl", null);
            result.CountryCode = dravivioJsonConvertor.GetString(jsonResult, "countrycode", null);
            result.Ranking = dravivioJsonConvertor.GetInt(jsonResult, "sum_rank", 0);
            result.RankSegments = dravivioJsonConvertor.GetInt(jsonResult, "sum_segments", 0);
            // sum_time is read only when present, so Time otherwise keeps its default.
            if (jsonResult["sum_time"] != null)
                result.Time = dravivioJsonConvertor.GetInt(jsonResult, "sum_time", 0);
            // parse segment results
            Newtonsoft.Json.Linq.JObject resultSegments = (Newtonsoft.Json.Linq.JObject)jsonResult["segments"];
            // Per-result segments are also a keyed JSON object. Only the values are read, in
            // property order, into a list presized to the property count.
            List<dravivioChallengeResultSegment> segmentResults = new List<dravivioChallengeResultSegment>(resultSegments.Count);
            foreach (var kp in resultSegments)
            {
                dravivioChallengeResultSegment segment = new dravivioChallengeResultSegment();
                Newtonsoft.Json.Linq.JToken jsonResultSegment = kp.Value;
                segment.SegmentID = dravivioJsonConvertor.GetInt(jsonResultSegment, "segmentid", 0);
                segment.Time = dravivioJsonConvertor.GetInt(jsonResultSegment, "time", 0);
                segment.Distance = dravivioJsonConvertor.GetInt(jsonResultSegment, "distance", 0);
                segment.Value = dravivioJsonConvertor.GetInt(jsonResultSegment, "value", 0);
                segmentResults.Add(segment);
            }
            result.Segments = segmentResults.ToArray();
            return result;
        }
    }
}
