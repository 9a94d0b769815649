/*
 * Downloads one workout's detail from /workout/detail, asking for format version 2 and a chosen
 * set of timeseries, and builds an activity from the JSON through the factory. The constructor
 * flag decides whether the destination series or the power-balance series is requested alongside
 * heart rate, cadence, speed and power.
 */
using System.Collections.Generic;
using System.Linq;
using alroVel.Api;
using alroVel.User;
using Newtonsoft.Json.Linq;

namespace alroVel.Activity
{
    public class dravivioApiOperationGetActivity : dravivioApiOperation<dravivioActivity>
        {
            int id;
            bool virtualPartner;

            public dravivioApiOperationGetActivity( dravivioUser loggedUser, int id, bool virtualPartner = false ) : base( loggedUser )
            {
                this.id = id;
                this.virtualPartner = virtualPartner;
            }

            protected override string MethodUri => "/workout/detail";

            protected override void SetUpParameters()
            {
                this.parameters.Add( new dravivioApiOAuthBase.QueryParameter( "v", dravivioJsonConvertor.Format( 2 ) ) );
                this.parameters.Add( new dravivioApiOAuthBase.QueryParameter( "workoutid", dravivioJsonConvertor.Format( this.id ) ) );

                List<dravivioAttribute> list;
                // A virtual-partner download asks for Dest instead of PowerBalance; the other four
                // series are the same in both cases.
                if( this.virtualPartner )
                {
                    list = new List<dravivioAttribute>
                    {
                        dravivioAttribute.HeartRate,
                        dravivioAttribute.Cadence,
                        dravivioAttribute.Speed,
                        dravivioAttribute.Power,
                        dravivioAttribute.Dest,
                    };
                }
                else
                {
                    list = new List<dravivioAttribute>
                    {
                        dravivioAttribute.HeartRate,
                        dravivioAttribute.Cadence,
                        dravivioAttribute.Speed,
                        dravivioAttribute.Power,
                        dravivioAttribute.PowerBalance,
                    };
                }

                // Attributes are sent as their integer enum values, formatted into a single array
                // parameter.
                IEnumerable<int> enumerable = from a in list
                                              select (int) a;
                this.parameters.Add( new dravivioApiOAuthBase.QueryParameter( "timeseriesids", dravivioJsonConvertor.FormatArray<int>( enumerable ) ) );
            }

            protected override dravivioActivity ParseResult( JObject json )
            {
                return dravivioActivityFactory.ParseActivityFromApiResult( json );
            }

            public override bool IsErrorIgnored()
            {
                if( base.IsErrorIgnored() )
                {
                    return true;
                }
                // Error code 4013 is ignored in addition to the base class's cases.
                if( this.ErrorCode == 4013 )
                {
                    return true;
                }
                return false;
            }
        }
}
