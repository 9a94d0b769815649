/*
 * API operation that fetches the logged user's friends from /user/friendsinfo and turns the
 * returned JSON array into friend records. It adds no request parameters. ParseResultArray maps
 * each array element to one dravivioUserFriendInfo.
 */
using alroVel.Api;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Text;

namespace alroVel.User.Friend
{
    public class dravivioApiOperationGetFriendsList : dravivioApiOperation<IEnumerable<dravivioUserFriendInfo>>
    {
        public dravivioApiOperationGetFriendsList(dravivioUser loggedUser)
            : base(loggedUser)
        {
        }

        /// <summary>
        /// No extra parameters: the request is defined by MethodUri and the user passed to the
        /// base.
        /// </summary>
        protected override void SetUpParameters()
        {
        }


        /// <summary>
        /// Replaced on each parse, and the returned sequence is this same list.
        /// </summary>
        List<dravivioUserFriendInfo> result;
        protected override IEnumerable<dravivioUserFriendInfo> ParseResultArray(JArray jsonArray)
        {
            result = new List<dravivioUserFriendInfo>();
            // Each element is cast to JObject by the foreach, so a non-object element throws
            // InvalidCastException.
            foreach (JObject jsonFriend in jsonArray)
            {
                dravivioUserFriendInfo userInfo = new dravivioUserFriendInfo();
                userInfo.Id = dravivioJsonConvertor.GetInt(jsonFriend, "userid");
                userInfo.UserName = dravivioJsonConvertor.GetString(jsonFriend, "username");
                userInfo.CountryCode = dravivioJsonConvertor.GetString(jsonFriend, "countrycode");
                userInfo.AvatarURL = dravivioJsonConvertor.GetString(jsonFriend, "avatar");
                // Only the career level's name is kept, read from the nested careerlevel token via
                // dravivioUserFactory.GetCareerName.
                userInfo.CareerLevelName = dravivioUserFactory.GetCareerName(jsonFriend["careerlevel"]);
                result.Add(userInfo);
            }
            return result;
        }
        protected override string MethodUri
        {
            get
            {
                return "/user/friendsinfo";
            }
        }
    }
}
