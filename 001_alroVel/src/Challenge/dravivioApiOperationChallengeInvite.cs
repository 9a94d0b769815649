/*
 * POSTs an invitation to "/challenges/invitation", sending the invited user's id as toid and the
 * challenge id as challengeid. It derives from the non-generic dravivioApiOperation and overrides
 * no parsing.
 */
using System.Net.Http;
using alroVel.User;
using alroVel.Api;

namespace alroVel.Challenge
{
    public class dravivioApiOperationChallengeInvite : dravivioApiOperation
    {
        private int _id;
        private int _userId;

        public dravivioApiOperationChallengeInvite(dravivioUser loggedUser, int id, int userId)
            : base(loggedUser)
        {
            _id = id;
            _userId = userId;
        }

        protected override string MethodUri
        {
            get { return "/challenges/invitation"; }
        }

        protected override HttpMethod HttpMethod
        {
            get { return HttpMethod.Post; }
        }

        protected override void SetUpParameters()
        {
            parameters.Add(new QueryParameter("toid", _userId.ToString()));
            parameters.Add(new QueryParameter("challengeid", _id.ToString()));
        }
        
    }
}
