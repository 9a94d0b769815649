/*
 * Builds dravivioUser objects and their parts from API JSON. CreateUserFromApiResult reads the
 * flat profile fields with fallback defaults. It then hands nested objects to the parsers below:
 * subscription with its trial, heart-rate and power zones, and the current and next career levels.
 * OAuth tokens come from a separate JSON object. It returns null when the JSON is missing or lacks
 * a positive user id or a user name. The other public helpers parse gender and career level and
 * create single-zone default settings.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Text;
using alroVel.Api;
using alroVel.User.Subscription;

namespace alroVel.User
{
    public class dravivioUserFactory
    {
        /// <summary>
        /// json is the user object. accessTokensJson may be null, in which case the token fields
        /// are left unset.
        /// </summary>
        public static dravivioUser CreateUserFromApiResult(JObject json, JObject accessTokensJson)
        {
            if (json == null)
            {
                return null;
            }

            dravivioUser result = new dravivioUser();
            result.Id = dravivioJsonConvertor.GetInt(json, "userid");
            // A missing or non-positive userid, e.g. 0, yields null before anything else is read.
            if (result.Id <= 0)
            {
                return null;
            }
            result.UpdateTimestamp = dravivioJsonConvertor.GetLong(json, "lastupdate");
            result.UserName = dravivioJsonConvertor.GetString(json, "username");
            // An empty or missing username also yields null.
            if (string.IsNullOrEmpty(result.UserName))
            {
                return null;
            }

            // Country falls back to us and language (below) to en when the keys are missing.
            result.CountryCode = dravivioJsonConvertor.GetString(json, "countryid", "us");

            result.Gender = ParseGender(json, "sex");
            result.FirstName = dravivioJsonConvertor.GetString(json, "firstname");
            result.LastName = dravivioJsonConvertor.GetString(json, "lastname");
            result.BirthDate = dravivioJsonConvertor.GetDate(json, "birthdate");
            result.LanguageCode = dravivioJsonConvertor.GetString(json, "lang", "en");
            string unitSystem = dravivioJsonConvertor.GetString(json, "units");
            // Only the exact string metric selects Metric. Anything else, including a missing key,
            // gives English.
            result.UnitSystem = unitSystem == "metric" ? dravivioUser.dravivioUserUnitSystem.Metric : dravivioUser.dravivioUserUnitSystem.English;
            result.PreferedSportID = dravivioJsonConvertor.GetInt(json, "sportid", 8);

            result.Email = dravivioJsonConvertor.GetString(json, "email");
            // Email counts as verified when the key is missing, since the default passed is true.
            result.EmailVerified = dravivioJsonConvertor.GetBool(json, "emailvalidated", true);

            // Defaults when missing: height 180, weight 75, FTP 200. MaxHR is read with no
            // explicit default.
            result.Height = dravivioJsonConvertor.GetInt(json, "height", 180);
            result.Weight = dravivioJsonConvertor.GetFloat(json, "weight", 75);
            result.FTP = dravivioJsonConvertor.GetInt(json, "ftp", 200);

            result.MaxHR = dravivioJsonConvertor.GetFloat(json, "maxhr");
            result.AvatarURL = dravivioJsonConvertor.GetString(json, "avatar");

            result.IsLimited = dravivioJsonConvertor.GetBool(json, "limited");

            // A subscription object is always assigned. A missing or non-object subscription gives
            // the default from ParseSubscription.
            result.Subscription = ParseSubscription(json["subscription"] as JObject);

            var zonesJson = json["zones"] as JObject;
            // Zones are set only when a zones object exists. Inside it, hr and power are each
            // parsed and set even if one array is missing, in which case ParseZones receives null.
            if (zonesJson != null)
            {
                IList<dravivioUserZone> hrZones = ParseZones(zonesJson["hr"] as JArray);
                result.SetZones(dravivioUserZonesSettings.dravivioUserZonesSettingsType.HeartRate, hrZones);

                IList<dravivioUserZone> pwrZones = ParseZones(zonesJson["power"] as JArray);
                result.SetZones(dravivioUserZonesSettings.dravivioUserZonesSettingsType.Power, pwrZones);
            }

            if (accessTokensJson != null)
            {
                // A missing key or secret becomes an empty string rather than null.
                result.OAuthTokenKey = dravivioJsonConvertor.GetString(accessTokensJson, "key", "");
                result.OAuthTokenSecret = dravivioJsonConvertor.GetString(accessTokensJson, "secret", "");
            }

            // Both career levels are always assigned. A missing object gives an empty
            // dravivioUserCareerLevel.
            result.CareerLevelCurrent = ParseCarrer(json["careerlevel"] as JObject);
            result.CareerLevelNext = ParseCarrer(json["careerlevel_next"] as JObject);

            return result;
        }

        /// <summary>
        /// Only female maps to Female. Any other value or a missing key yields Male.
        /// </summary>
        public static dravivioUser.dravivioUserGender ParseGender(JObject json, string key)
        {
            string genderStr = dravivioJsonConvertor.GetString(json, key);
            dravivioUser.dravivioUserGender result = (genderStr == "female") ? dravivioUser.dravivioUserGender.Female : dravivioUser.dravivioUserGender.Male;
            return result;
        }

        /// <summary>
        /// Returns a default-constructed level when json is null, so callers never receive null.
        /// </summary>
        public static dravivioUserCareerLevel ParseCarrer(JObject json)
        {
            dravivioUserCareerLevel result = new dravivioUserCareerLevel();

            if (json == null)
                return result;
            result.Order = dravivioJsonConvertor.GetInt(json, "order");
            result.Name = dravivioJsonConvertor.GetString(json, "name");
            result.LogoVerticalUrl = dravivioJsonConvertor.GetString(json, "logo_vertical");
            result.LogoHorizontalUrl = dravivioJsonConvertor.GetString(json, "logo_horizontal");
            result.LevelCount = dravivioJsonConvertor.GetInt(json, "levelscount");
            result.Color = dravivioJsonConvertor.GetString(json, "color");
            return result;
        }

        /// <summary>
        /// Reads name from any token. Used for friend entries, where only the level name is kept.
        /// </summary>
        public static string GetCareerName(JToken json)
        {
            return dravivioJsonConvertor.GetString(json, "name");
        }

        /// <summary>
        /// One zone with id 1 and threshold 250, in the default color.
        /// </summary>
        public static dravivioUserZonesSettings CreateDefaultHeartRateZones()
        {
            dravivioUserZonesSettings result = new dravivioUserZonesSettings(dravivioUserZonesSettings.dravivioUserZonesSettingsType.HeartRate)
            {
                Zones =
            {
                new dravivioUserZone(1, 250),
            }
            };
            return result;
        }
        /// <summary>
        /// Same shape as the heart-rate default, with threshold 500.
        /// </summary>
        public static dravivioUserZonesSettings CreateDefaultPowerZones()
        {
            dravivioUserZonesSettings result = new dravivioUserZonesSettings(dravivioUserZonesSettings.dravivioUserZonesSettingsType.Power)
            {
                Zones =
            {
                new dravivioUserZone(1, 500),
            }
            };
            return result;
        }

        /// <summary>
        /// Ids are assigned by array position starting at 1, e.g. three zones get 1, 2, 3. Zone Id
        /// can be set only once, which works here because ParseZone leaves Id at its unset value.
        /// </summary>
        private static IList<dravivioUserZone> ParseZones(JArray jsonArray)
        {
            var result = dravivioJsonConvertor.ParseList(jsonArray, ParseZone);

            for (int i = 0; i < result.Count; i++)
            {
                result[i].Id = i + 1;
            }

            return result;
        }

        private static dravivioUserZone ParseZone(JObject json)
        {
            dravivioUserZone result = new dravivioUserZone();
            result.ThresholdValue = dravivioJsonConvertor.GetInt(json, "abs");
            var colorStr = dravivioJsonConvertor.GetString(json, "color");
            // A missing or empty color uses the shared default color.
            if (string.IsNullOrEmpty(colorStr))
            {
                result.Color = dravivioUserZone.DefaultColor;
            }
            else
            {
                // The string is parsed as hexadecimal and the alpha byte forced to ff, e.g. ff0000
                // becomes 0xffff0000, opaque red. unchecked is needed because 0xff000000 does not
                // fit in int as a constant.
                int colorVal = dravivioJsonConvertor.ParseInt(colorStr, 16);
                result.ColorValue = colorVal | unchecked((int)0xff000000);
            }
            return result;
        }

        /// <summary>
        /// A null json gives a default subscription. Otherwise deviceallowed and isowner default to
        /// true when missing.
        /// </summary>
        private static dravivioUserSubscription ParseSubscription(JObject json)
        {
            var result = new dravivioUserSubscription();
            if (json == null)
                return result;

            var type = dravivioJsonConvertor.GetString(json, "type");
            // STANDARD and PREMIUM map directly. A missing type gives None without logging, while
            // any other string is logged and also becomes None.
            switch (type)
            {
                case "STANDARD":
                    result.Type = dravivioUserSubscriptionType.Standard;
                    break;
                case "PREMIUM":
                    result.Type = dravivioUserSubscriptionType.Premium;
                    break;
                case null:
                    result.Type = dravivioUserSubscriptionType.None;
                    break;
                default:
                    dravivioLogger.GetLogger(typeof(dravivioUserFactory)).Error($"Unknown trial type: {type}");
                    result.Type = dravivioUserSubscriptionType.None;
                    break;
            }

            // remainingtime is in seconds, e.g. 86400 becomes a one-day TimeSpan.
            result.RemainingTime = TimeSpan.FromSeconds(dravivioJsonConvertor.GetLong(json, "remainingtime"));
            result.DeviceAllowed = dravivioJsonConvertor.GetBool(json, "deviceallowed", true);
            result.IsOwner = dravivioJsonConvertor.GetBool(json, "isowner", true);

            // The trial belongs to the subscription and is filled in place. A missing trial leaves
            // it as the subscription constructed it.
            ParseTrial(json["trial"] as JObject, result.Trial);

            return result;
        }

        /// <summary>
        /// Writes into an existing trial instead of creating one. A null json changes nothing.
        /// </summary>
        private static void ParseTrial(JObject json, dravivioUserTrial result)
        {
            if (json == null)
                return;

            var type = dravivioJsonConvertor.GetString(json, "type");
            // Four known types map one to one. An unknown or missing type is logged and treated as
            // Trial.
            switch (type)
            {
                case "FIRSTRIDE":
                    result.Type = dravivioUserTrialType.FirstRide;
                    break;
                case "VERIFYEMAIL":
                    result.Type = dravivioUserTrialType.VerifyEmail;
                    break;
                case "TRIAL":
                    result.Type = dravivioUserTrialType.Trial;
                    break;
                case "TRIAL_DEVICE":
                    result.Type = dravivioUserTrialType.TrialDevice;
                    break;
                default:
                    dravivioLogger.GetLogger(typeof(dravivioUserFactory)).Error($"Unknown subscription type: {type}");
                    result.Type = dravivioUserTrialType.Trial;
                    break;
            }
            // Seconds are read as an int here, while the subscription reads a long.
            result.RemainingTime = TimeSpan.FromSeconds(dravivioJsonConvertor.GetInt(json, "remainingtime"));
        }
    }
}
