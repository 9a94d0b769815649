/*
 * POSTs a single challengeid parameter to "/challenges/register" for the dravivioUser handed to
 * the base operation. It derives from the non-generic dravivioApiOperation and parses no result.
 */
using System.Net.Http;
using alroVel.User;
using alroVel.Api;

namespace alroVel.Challenge
{
    public class dravivioApiOperationChallengeRegister : dravivioApiOperation
    {
        private int _id;
        public dravivioApiOperationChallengeRegister(dravivioUser loggedUser, int id)
            : base(loggedUser)
        {
            _id = id;
        }
        protected override string MethodUri
        {
            get { return "/challenges/register"; }
        }

        protected override HttpMethod HttpMethod
        {
            get { return HttpMethod.Post; }
        }

        protected override void SetUpParameters()
        {
            parameters.Add(new QueryParameter("challengeid", _id.ToString()));
        }
    }
}
