/*
 * Fetches the user's workout list from user/workout/list with no extra parameters and turns each
 * array element into an activity info through the factory.
 */
using System.Collections.Generic;
using alroVel.Api;
using alroVel.User;
using Newtonsoft.Json.Linq;

namespace alroVel.Activity
{
    public class dravivioApiOperationFindActivity : dravivioApiOperation<dravivioActivityInfo[]>
        {
            public dravivioApiOperationFindActivity( dravivioUser loggedUser ) : base( loggedUser )
            {
            }

            protected override void SetUpParameters()
            {
            }

            protected override string MethodUri => "user/workout/list";

            protected override dravivioActivityInfo[] ParseResultArray( JArray jsonArray )
            {
                var list = new List<dravivioActivityInfo>();
                // The foreach casts each element to JObject, so a non-object element throws
                // InvalidCastException; infos keep the response order.
                foreach( JObject jInfoObject in jsonArray )
                {
                    list.Add( dravivioActivityFactory.CreateActivityInfoFromApiResult( jInfoObject ) );
                }
                return list.ToArray();
            }
        }
}
