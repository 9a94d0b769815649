/*
 * Renames a workout on the server by id with a POST request. A not-found error code gets its own
 * exception type and is also treated as ignorable.
 */
using alroVel.Api;
using alroVel.User;
using log4net;
using System.Net.Http;

namespace alroVel.Workout
{
    public class dravivioApiOperationRenameWorkout : dravivioApiOperation
    {
        private int id;
        private string name;

        public dravivioApiOperationRenameWorkout(dravivioUser loggedUser, int id, string name)
            : base(loggedUser)
        {
            this.id = id;
            this.name = name;
        }

        protected override string MethodUri
        {
            get { return "/interval/rename"; }
        }

        protected override HttpMethod HttpMethod
        {
            get { return HttpMethod.Post; }
        }

        protected override void SetUpParameters()
        {
            // Both values pass through dravivioJsonConvertor.Format, the same formatter used for
            // other API parameters.
            parameters.Add(new dravivioApiOAuthBase.QueryParameter("intervalid",dravivioJsonConvertor.Format(id)));
            parameters.Add(new dravivioApiOAuthBase.QueryParameter("name", dravivioJsonConvertor.Format(name)));
        }

        /// <summary>
        /// Error code 4058 becomes a dravivioApiNotFoundException so callers can tell a missing
        /// workout apart from other failures. Any other code falls back to the base mapping.
        /// </summary>
        protected override dravivioApiException GetSpecificException()
        {
            //Interval 4058 not_found Interval not found. 
            if (ErrorCode == 4058)
            {
                return new dravivioApiNotFoundException(Error);
            }
            return base.GetSpecificException();
        }

        /// <summary>
        /// The base decides first. Code 4058 is then also ignored, so renaming a workout that no
        /// longer exists does not surface as an error.
        /// </summary>
        public override bool IsErrorIgnored()
        {
            if (base.IsErrorIgnored())
                return true;

            // error ignored
            if (this.ErrorCode == 4058)
            {
                // Interval 4058 not_found Interval not found. 
                return true;
            }
            return false;
        }
    }
}
