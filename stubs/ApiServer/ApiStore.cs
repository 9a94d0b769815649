// Stands in for the Sydenor API server's database: named collections of JSON objects, each seeded
// from data/<name>.json beside the server (copied to ApiServerData/), plus the sign-in codes and
// OAuth tokens it hands out. Kept in memory for the life of one server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;

namespace ApiServer
{
    public class ApiStore
    {
        /// <summary>Taken by the server around every call.</summary>
        public readonly object Lock = new object();

        readonly string dataDir;
        readonly Dictionary<string, JArray> collections = new Dictionary<string, JArray>();

        /// <summary>Sign-in codes handed to the browser's redirect: code to user id.</summary>
        public readonly Dictionary<string, int> Codes = new Dictionary<string, int>();
        /// <summary>Access tokens: key to its secret and user id.</summary>
        public readonly Dictionary<string, (string secret, int userId)> Tokens = new Dictionary<string, (string, int)>();

        public ApiStore(string dataDir)
        {
            this.dataDir = dataDir;
        }

        /// <summary>The folder of the seed data files.</summary>
        public string DataDir => dataDir;

        /// <summary>A collection by name; loaded from data/&lt;name&gt;.json the first time, empty without one.</summary>
        public JArray this[string name]
        {
            get
            {
                lock (Lock)
                {
                    if (!collections.TryGetValue(name, out JArray items))
                    {
                        string file = Path.Combine(dataDir, name + ".json");
                        items = File.Exists(file) ? JArray.Parse(File.ReadAllText(file)) : new JArray();
                        collections[name] = items;
                    }
                    return items;
                }
            }
        }

        public IEnumerable<JObject> All(string name) => this[name].OfType<JObject>();

        public JObject Find(string name, string idKey, long id) => All(name).FirstOrDefault(o => (long?)o[idKey] == id);

        /// <summary>Adds an item under the next free id.</summary>
        public JObject Add(string name, string idKey, JObject item)
        {
            lock (Lock)
            {
                item[idKey] = All(name).Select(o => (long?)o[idKey] ?? 0).DefaultIfEmpty(0).Max() + 1;
                this[name].Add(item);
                return item;
            }
        }

        public JObject Account(int userId) => Find("accounts", "userid", userId);

        public JObject AccountByName(string userName) =>
            All("accounts").FirstOrDefault(a => string.Equals((string)a["username"], userName, StringComparison.OrdinalIgnoreCase));

        public static string NewSecret() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();

        /// <summary>Gives the account premium until the given time. Only a test's own code calls this: no endpoint does.</summary>
        public void MakePremium(int userId, DateTime until)
        {
            lock (Lock)
            {
                Account(userId)["premiumuntil"] = until.ToUniversalTime();
            }
        }

        /// <summary>Gives the account a trial (FIRSTRIDE, VERIFYEMAIL, TRIAL, TRIAL_DEVICE) until the given time. Only a test's own code calls this.</summary>
        public void GiveTrial(int userId, string type, DateTime until)
        {
            lock (Lock)
            {
                Account(userId)["trial"] = new JObject { ["type"] = type, ["until"] = until.ToUniversalTime() };
            }
        }
    }
}
