/*
 * Deletes one workout on the server by id with a DELETE request to /workout/detail carrying
 * workoutid; no activity is built from the response.
 */
using System.Net.Http;
using alroVel.Api;
using alroVel.User;
using Newtonsoft.Json.Linq;

namespace alroVel.Activity
{
    public class dravivioApiOperationDeleteActivity : dravivioApiOperation<dravivioActivity>
        {
            private int workoutId;

            public dravivioApiOperationDeleteActivity( dravivioUser loggedUser, int id ) : base( loggedUser )
            {
                this.workoutId = id;
            }

            protected override string MethodUri => "/workout/detail";
            protected override HttpMethod HttpMethod => HttpMethod.Delete;

            protected override void SetUpParameters()
            {
                this.parameters.Add( new dravivioApiOAuthBase.QueryParameter( "workoutid",
                    dravivioJsonConvertor.Format( this.workoutId ) ) );
            }

            protected override dravivioActivity ParseResult( JToken json )
            {
                return null;
            }

            public override bool IsErrorIgnored()
            {
                if( base.IsErrorIgnored() )
                {
                    return true;
                }
                // 404 is ignored in addition to the base class's cases, so a workout the server
                // does not have is not reported as an error.
                if( this.ErrorCode == 404 )
                {
                    return true;
                }
                return false;
            }
        }
}
