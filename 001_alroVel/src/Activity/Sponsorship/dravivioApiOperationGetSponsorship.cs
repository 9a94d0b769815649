/*
 * Requests sponsorship content for an activity from the /workout/sponsorship endpoint and turns
 * the JSON reply into a dravivioSponsorship. SetUpParameters adds optional query filters for the
 * training type and the activity id. ParseResult maps the reply's string fields and parses its two
 * enum values by name.
 */
using alroVel.Api;
using alroVel.Training;
using alroVel.User;
using Newtonsoft.Json.Linq;
using System;
using System.Text;

namespace alroVel.Activity.Sponsorship
{
    public class dravivioApiOperationGetSponsorship : dravivioApiOperation<dravivioSponsorship>
    {
        private Training.dravivioTrainingType Type { get; set; }

        private int? Id { get; set; }

        protected override string MethodUri 
        {
            get { return "/workout/sponsorship"; }
        }

        public dravivioApiOperationGetSponsorship(dravivioUser loggedUser, Training.dravivioTrainingType type, int? id)
            : base(loggedUser)
        {
            this.Type = type;
            this.Id = id;
        }

        /// <summary>
        /// The type filter is sent as the lowercase enum name, so Workout becomes workout. A type
        /// of Unspecify or a null id leaves that parameter out.
        /// </summary>
        protected override void SetUpParameters()
        {
            if (Type != dravivioTrainingType.Unspecify)
            {
                String typeString = this.Type.ToString().ToLower();
                parameters.Add(new dravivioApiOAuthBase.QueryParameter("activitytype", typeString));
            }

            if (Id != null)
            {
                parameters.Add(new dravivioApiOAuthBase.QueryParameter("activityid", dravivioJsonConvertor.Format(this.Id)));
            }
        }

        protected override dravivioSponsorship ParseResult(JObject json)
        {
            dravivioSponsorship sponsorship = new dravivioSponsorship();

            String typeString = dravivioJsonConvertor.GetString(json, "activitytype", null);
            // The reply uses default for no specific type, which maps to Unspecify. Any other name
            // is matched case-insensitively, and Enum.Parse throws if it names no member.
            if (typeString == "default")
                sponsorship.Type = dravivioTrainingType.Unspecify;
            else
                sponsorship.Type = (dravivioTrainingType)Enum.Parse(typeof(dravivioTrainingType), typeString, true);

            String contentTypeString = dravivioJsonConvertor.GetString(json, "contenttype", null);
            // This also throws when contenttype names no dravivioContentType member.
            sponsorship.ContentType = (dravivioContentType)Enum.Parse(typeof(dravivioContentType), contentTypeString, true);

            sponsorship.ContentUrl = dravivioJsonConvertor.GetString(json, "contenturl", null);
            sponsorship.SponsorUrl = dravivioJsonConvertor.GetString(json, "sponsorurl", null);

            sponsorship.Text = dravivioJsonConvertor.GetString(json, "text", null);

            return sponsorship;
        }
    }
}
