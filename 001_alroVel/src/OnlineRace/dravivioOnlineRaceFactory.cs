/*
 * Turns the server's JSON for a race and its riders into objects, reading each field by name
 * through the JSON helpers. The riders of a race are parsed one by one with ParseRider.
 */
using alroVel.Api;
using alroVel.Route;
using Newtonsoft.Json.Linq;

namespace alroVel.OnlineRace
{
    public static class dravivioOnlineRaceFactory
    {
        public static dravivioOnlineRace ParseRace(JObject json)
        {
            // The route is optional: as gives null when it is missing or not an object, and the
            // race then has no route.
            var route = json["route"] as JObject;
            return new dravivioOnlineRace
            {
                Id = json.GetInt("id"),
                Name = json.GetString("name"),
                StartTime = json.GetDateTime("starttime", toLocal: true),
                Status = dravivioOnlineRaceStatusConverter.FromJsonString(json.GetString("status")),
                Route = route == null ? null : dravivioRouteFactory.CreateRouteOverviewFromApiResult(route),
                PasswordRequired = json.GetBool("passwordrequired"),
                DeviceFilter = (dravivioOnlineRaceDeviceFilter)json.GetInt("devicefilter"),
                Riders = dravivioJsonConvertor.ParseList(json["riders"] as JArray, ParseRider).ToArray()
            };
        }

        public static dravivioOnlineRider ParseRider(JObject json)
        {
            return new dravivioOnlineRider
            {
                UserId = json.GetInt("gid"),
                UserName = json.GetString("username"),
                UserAvatarURL = json.GetString("avatar"),
                UserCountryCode = json.GetString("countrycode"),
                RaceNumber = json.GetInt("racenumber"),
                Status = dravivioOnlineRiderStatusConverter.FromJsonString(json.GetString("status")),
                Distance = json.GetDouble("distance"),
                RideTime = json.GetDouble("ridetime"),
                Speed = json.GetInt("speed"),
                Power = json.GetInt("power"),
                Cadence = json.GetInt("cadence"),
                HeartRate = json.GetInt("heartrate")
            };
        }
    }
}
