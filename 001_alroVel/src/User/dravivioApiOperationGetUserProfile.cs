/*
 * Fetches the logged-in user's profile from /user/profile and turns the JSON reply into a user
 * object. The constructor keeps the device id and name, SetUpParameters turns them into query
 * parameters next to the user id, and ParseResult hands the reply to the user factory.
 */
using alroVel.Api;
using alroVel.User;
using Newtonsoft.Json.Linq;

namespace alroVel.User
{
    public class dravivioApiOperationGetUserProfile:dravivioApiOperation<dravivioUser>
    {
        private string _deviceId;
        private string _deviceName;

        public dravivioApiOperationGetUserProfile(dravivioUser loggedUser, string deviceId, string deviceName):base(loggedUser)
        {
            _deviceId = deviceId;
            _deviceName = deviceName;
        }

        protected override string MethodUri
        {
            get
            {
                return "/user/profile";
            }

            
        }

        protected override void SetUpParameters()
        {
            parameters.Add(new QueryParameter("userid", oAuthUser.Id.ToString()));
            // Device id and name are skipped when null or empty, so the query may carry only the
            // user id and the subscription version.
            if (!string.IsNullOrEmpty(_deviceId))
            {
                parameters.Add(new QueryParameter("deviceid", _deviceId));
            }
            if (!string.IsNullOrEmpty(_deviceName))
            {
                parameters.Add(new QueryParameter("devicename", _deviceName));
            }
			parameters.Add(new QueryParameter("subscriptionversion", "2"));
		}

        protected override dravivioUser ParseResult(JObject json)
        {
            return dravivioUserFactory.CreateUserFromApiResult(json, null);
        }
    }
}
