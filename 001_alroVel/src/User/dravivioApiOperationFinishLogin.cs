/*
 * Exchanges a login authorization code for a signed-in user. The constructors store the code, the
 * remember flag and the device details. SetUpParameters turns these into query parameters for a
 * POST to the authenticate endpoint. ParseResult then builds a dravivioUser from the access-token
 * and user-profile objects in the JSON reply.
 */
using System;
using System.Net.Http;
using alroVel.Api;
using Newtonsoft.Json.Linq;

namespace alroVel.User
{
    public class dravivioApiOperationFinishLogin : dravivioApiOperation<dravivioUser>
    {
        private string _token;
        private string _verifier;
        private string _deviceId;
        private string _deviceName;
        private string _remember;

        public bool RememberUser
        {
            // Only the exact string "1" counts as remembering the user; null, empty, "true" or
            // "yes" all give false. The null check keeps Equals from being called on null.
            get { return !String.IsNullOrEmpty(_remember) && _remember.Equals("1"); }
        }

        public dravivioApiOperationFinishLogin(string token, string remember, string deviceId, string deviceName) : base(null)
        {
            _token = token;
            _deviceId = deviceId;
            _deviceName = deviceName;
            _remember = remember;
        }

        public dravivioApiOperationFinishLogin(string token, string remember, string verifier, string deviceId, string deviceName) : this(token, remember, deviceId, deviceName)
        {
            _verifier = verifier;
        }

        protected override void SetUpParameters()
        {
            parameters.Add(new QueryParameter("code", _token));
            parameters.Add(new QueryParameter("grant_type", "authorization_code"));
            parameters.Add(new QueryParameter("redirect_uri", String.Format("{0}/oauthrequest/appcallback", dravivioApplicationBackendConfig.MyUrl)));
            parameters.Add(new QueryParameter("client_id", "YOUR_CLIENT_ID"));
            parameters.Add(new QueryParameter("client_secret", "YOUR_CLIENT_SECRET"));
            // Device id and name are added only when they are non-empty, so the request never
            // carries blank device parameters.
            if (!String.IsNullOrEmpty(_deviceId)) parameters.Add(new QueryParameter("deviceid", _deviceId));
            if (!String.IsNullOrEmpty(_deviceName)) parameters.Add(new QueryParameter("devicename", _deviceName));
            parameters.Add(new QueryParameter("subscriptionversion", "2"));
        }
        protected override dravivioUser ParseResult(JObject json)
        {
            // The `as` casts give null when a key is missing or its value is not a JSON object, so
            // both of those cases end in the exception below.
            JObject at = (json["accesstoken"] as JObject);
            JObject up = (json["userprofile"] as JObject);
            if (at == null || up == null)
                throw new InvalidApiResponseException("no userprofile");
            return dravivioUserFactory.CreateUserFromApiResult(up, at);
        }
        protected override HttpMethod HttpMethod
        {
            get { return HttpMethod.Post; }
        }
        protected override String MethodUri
        {
            get { return "/user/authenticatemix"; }
        }

    }
}
