/*
 * Sends a PUT with no query parameters to /user/verifyemailresend for the given user. It overrides
 * only the address, the HTTP method and an empty parameter setup, and being the non-generic
 * operation it declares no parse step.
 */
using alroVel.Api;
using System.Net.Http;

namespace alroVel.User
{
    /// <summary>
    /// Asks the server to resend the verification e-mail.
    /// </summary>
    public class dravivioApiOperationPutUserVerifyEmailResend : dravivioApiOperation
    {
        public dravivioApiOperationPutUserVerifyEmailResend(dravivioUser user)
            : base(user)
        {
        }

        protected override string MethodUri
        {
            get
            {
                return "/user/verifyemailresend";
            }
        }

        protected override HttpMethod HttpMethod
        {
            get
            {
                return HttpMethod.Put;
            }
        }

        protected override void SetUpParameters()
        {
        }
    }
}
