/*
 * Requests "/challenges/list" with no query parameters and parses the returned JSON array into
 * challenge summaries. Parsing goes through ParseResultArray rather than ParseResult, and the
 * factory's sequence is turned into an array.
 */
using System.Linq;
using alroVel.Api;
using alroVel.User;

namespace alroVel.Challenge
{
    public class dravivioApiOperationChallengeList : dravivioApiOperation<alroVel.Challenge.dravivioChallengeInfo[]>
    {
        public dravivioApiOperationChallengeList(dravivioUser loggedUser)
            : base(loggedUser)
        { }
        protected override string MethodUri
        {
            get { return "/challenges/list"; }
        }

        protected override void SetUpParameters()
        {
        }

        protected override alroVel.Challenge.dravivioChallengeInfo[] ParseResultArray(Newtonsoft.Json.Linq.JArray jsonArray)
        {
            return dravivioChallengeFactory.ParseChallengeInfos(jsonArray).ToArray();
        }
    }
}
