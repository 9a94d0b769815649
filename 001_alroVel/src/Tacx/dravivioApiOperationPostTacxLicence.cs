using System.Net.Http;
using alroVel.Api;
using alroVel.User;
using Newtonsoft.Json.Linq;

namespace alroVel.Tacx
{
    /// <summary>
    /// The licence server's answer to a licence code: taken, or refused with its reason ("keyInvalid", "keyUsed").
    /// </summary>
    public class dravivioApiOperationPostTacxLicenceResult
    {
        public bool IsSuccess { get; set; }

        public string Code { get; set; }

        public string Message { get; set; }
    }

    /// <summary>
    /// Gives the user's licence code of a Tacx product to the licence server.
    /// </summary>
    public class dravivioApiOperationPostTacxLicence : dravivioApiOperation<dravivioApiOperationPostTacxLicenceResult>
    {
        private readonly string product;
        private readonly string serialKey;

        public dravivioApiOperationPostTacxLicence(dravivioUser loggedUser, string product, string serialKey) : base(loggedUser)
        {
            this.product = product;
            this.serialKey = serialKey;
        }

        protected override HttpMethod HttpMethod
        {
            get { return HttpMethod.Post; }
        }

        protected override string MethodUri
        {
            get { return "/user/tacxlicence"; }
        }

        protected override void SetUpParameters()
        {
            parameters.Add(new QueryParameter("product", product));
            parameters.Add(new QueryParameter("serialkey", serialKey));
        }

        protected override dravivioApiOperationPostTacxLicenceResult ParseResult(JObject json)
        {
            return new dravivioApiOperationPostTacxLicenceResult
            {
                IsSuccess = json.GetBool("success"),
                Code = json.GetString("code"),
                Message = json.GetString("message")
            };
        }
    }

    /// <summary>
    /// The Tacx products the user has a licence of.
    /// </summary>
    public class dravivioApiOperationGetTacxLicences : dravivioApiOperation<string[]>
    {
        public dravivioApiOperationGetTacxLicences(dravivioUser loggedUser) : base(loggedUser)
        {
        }

        protected override string MethodUri
        {
            get { return "/user/tacxlicences"; }
        }

        protected override string[] ParseResultArray(JArray jsonArray)
        {
            return jsonArray.ToObject<string[]>();
        }
    }
}
