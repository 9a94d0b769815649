// Stands in for the Sydenor API server's account endpoints: the sign-in page and code exchange,
// the profile, year stats, zones, friends, the verification e-mail, vouchers (always refused) and the state of
// the user's asynchronous server processes.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ApiServer
{
    public static class UserEndpoints
    {
        static readonly string[] ProfileFields =
            { "username", "birthdate", "lastname", "firstname", "units", "countryid", "sex", "lang" };
        static readonly string[] ProfileNumbers = { "weight", "height", "ftp", "sportid" };

        public static void Map(ApiServer server)
        {
            var store = server.Store;

            // The sign-in page: redirects the browser to the app's redirect URI with a code for the given account.
            server.Map("GET", "oauth/authorize", r =>
            {
                var account = store.AccountByName(r.Require("account")) ?? throw ApiError.NotFound(4001, "Account");
                string code = ApiStore.NewSecret();
                store.Codes[code] = (int)account["userid"];
                r.RedirectTo = r.Require("redirect_uri") + "?code=" + code + "&remember_me=1";
                return null;
            }, ApiServer.Auth.None);

            // Exchanges the code for an access token.
            server.Map("POST", "user/authenticatemix", r =>
            {
                if (r["grant_type"] != "authorization_code" || !store.Codes.Remove(r.Require("code"), out int userId))
                    throw new ApiError(400, 4002, "invalid_grant", "Invalid or used code.");
                string key = ApiStore.NewSecret(), secret = ApiStore.NewSecret();
                store.Tokens[key] = (secret, userId);
                return new JObject
                {
                    ["accesstoken"] = new JObject { ["key"] = key, ["secret"] = secret },
                    ["userprofile"] = Profile(store.Account(userId)),
                };
            }, ApiServer.Auth.Consumer);

            server.Map("GET", "user/profile", r => Profile(r.Account));

            server.Map("PUT", "user/profile", r =>
            {
                foreach (string f in ProfileFields.Where(f => r[f] != null))
                    r.Account[f] = r[f];
                foreach (string f in ProfileNumbers.Where(f => r[f] != null))
                    r.Account[f] = long.TryParse(r[f], out long n) ? n : double.Parse(r[f], System.Globalization.CultureInfo.InvariantCulture);
                long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                r.Account["lastupdate"] = Math.Max(now, ((long?)r.Account["lastupdate"] ?? 0) + 1);
                return r.Account["lastupdate"];
            });

            // Sums of the user's activities this year (items of "activities": userid, starttime, work, distance, ascent).
            server.Map("GET", "user/yearstats", r =>
            {
                var mine = store.All("activities").Where(a => (int?)a["userid"] == r.UserId && ((DateTime?)a["starttime"])?.Year == DateTime.Now.Year).ToList();
                return new JObject
                {
                    ["work"] = mine.Sum(a => (long?)a["work"] ?? 0),
                    ["distance"] = mine.Sum(a => (double?)a["distance"] ?? 0),
                    ["ascent"] = mine.Sum(a => (double?)a["ascent"] ?? 0),
                };
            });

            server.Map("PUT", "user/verifyemailresend", r =>
            {
                if ((bool?)r.Account["emailvalidated"] == true)
                    throw new ApiError(400, 4005, "email_verified", "E-mail is verified already.");
                r.Account["verifyemailsent"] = ((int?)r.Account["verifyemailsent"] ?? 0) + 1;
                return true;
            });

            // The accounts whose ids the account lists in "friends".
            server.Map("GET", "user/friendsinfo", r => new JArray(((JArray)r.Account["friends"] ?? new JArray())
                .Select(id => store.Account((int)id)).Where(f => f != null)
                .Select(f => new JObject { ["userid"] = f["userid"], ["username"] = f["username"], ["countrycode"] = f["countryid"], ["avatar"] = f["avatar"], ["careerlevel"] = f["careerlevel"] })));

            // The account's heart rate ("heart") or power ("watt") zones.
            server.Map("GET", "user/zone", r =>
            {
                var zones = (JArray)r.Account["zones"]?[r.Require("zonetypeid") == "heart" ? "hr" : "power"] ?? new JArray();
                return new JArray(zones.Select((z, i) => new JObject { ["id"] = i + 1, ["thresholdvalue"] = z["abs"], ["color"] = z["color"] }));
            });

            // No voucher is valid here.
            server.Map("POST", "user/voucher", r =>
            {
                r.Require("voucher");
                throw new ApiError(400, 4070, "voucher_invalid", "Voucher is not valid.");
            });

            // State of a server process of the user (items of "processes": processid, userid, state, statedetail, result).
            server.Map("GET", "user/asyncstate", r =>
            {
                var p = store.All("processes").FirstOrDefault(o => (string)o["processid"] == r.Require("processid") && (int?)o["userid"] == r.UserId);
                return p == null ? null : new JObject { ["state"] = p["state"], ["statedetail"] = p["statedetail"], ["result"] = p["result"] };
            });
        }

        /// <summary>The profile as the server sends it: the account with its subscription. Accounts are free unless premium was given.</summary>
        public static JObject Profile(JObject account)
        {
            var profile = (JObject)account.DeepClone();
            profile.Remove("premiumuntil");
            profile.Remove("trial");
            var subscription = new JObject { ["deviceallowed"] = true, ["isowner"] = true };
            var until = (DateTime?)account["premiumuntil"];
            if (until > DateTime.UtcNow)
            {
                subscription["type"] = "PREMIUM";
                subscription["remainingtime"] = (long)(until.Value - DateTime.UtcNow).TotalSeconds;
            }
            if (account["trial"] is JObject trial)
                subscription["trial"] = new JObject { ["type"] = trial["type"], ["remainingtime"] = (long)Math.Max(0, ((DateTime)trial["until"] - DateTime.UtcNow).TotalSeconds) };
            profile["subscription"] = subscription;
            return profile;
        }
    }
}
