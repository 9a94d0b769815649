/*
 * Runs the /route/list API call. SetUpParameters turns a dravivioRouteFindRequest into query
 * parameters, adding only the filters that are set, and always adds a limit of 100.
 * ParseResultArray turns each element of the returned JSON array into an overview through
 * dravivioRouteFactory, keeping the server's order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Newtonsoft.Json.Linq;
using alroVel.Api;
using alroVel.Route.RoutePoint;
using alroVel.Synchronization;
using alroVel.User;
namespace alroVel.Route
{
	public class dravivioApiOperationRouteFind : dravivioApiOperation<dravivioRouteOverview[]>
	{
		#region private data

		private dravivioRouteFindRequest request;
		
		#endregion
		
		public dravivioApiOperationRouteFind(dravivioUser loggedUser, dravivioRouteFindRequest request) : base( loggedUser )
		{
			this.request = request;
		}

		protected override void SetUpParameters()
		{
			// set EAPIv1 parameters
			if ( request.CategoryId > 0 )
				parameters.Add( new QueryParameter("category", request.CategoryId.ToString()) );

			// Null or empty strings are left out of the query.
			if ( !String.IsNullOrEmpty( request.Name ) )
				parameters.Add( new QueryParameter("name", request.Name) );

			if ( !String.IsNullOrEmpty( request.Owner ) )
				parameters.Add( new QueryParameter("owner", request.Owner) );

			if ( !String.IsNullOrEmpty( request.CountryCode ) )
				parameters.Add( new QueryParameter("countrycode", request.CountryCode) );

			if ( request.HasVideo )
				parameters.Add( new QueryParameter("video", "1") );

			// Only the value "certified" is ever sent; a false flag sends no certification filter
			// at all.
			if ( request.IsCertified )
				parameters.Add( new QueryParameter("certification", "certified") );

			// The "0" format rounds to a whole number, so a LengthFrom of 12.6 is sent as "13".
			if ( request.LengthFrom > 0f )
				parameters.Add( new QueryParameter("lengthfrom",  request.LengthFrom.ToString("0")) );

			// float.MaxValue counts as no upper bound, so lengthto is left out, just as it is for
			// zero.
			if ((request.LengthTo > 0.0f) && (request.LengthTo < float.MaxValue))
				parameters.Add( new QueryParameter("lengthto", request.LengthTo.ToString("0"))  );

			if ( request.ClimbFrom > 0f )
				parameters.Add( new QueryParameter("climbfrom", request.ClimbFrom.ToString("0")) );

			if ((request.ClimbTo > 0f) && (request.ClimbTo < float.MaxValue))
				parameters.Add( new QueryParameter("climbto",  request.ClimbTo.ToString("0")) );

			if ( request.AvgSlopeFrom > 0f )
				parameters.Add( new QueryParameter("avgslopefrom", request.AvgSlopeFrom.ToString("0")) );

			if ( request.AvgSlopeTo > 0f )
				parameters.Add( new QueryParameter("avgslopeto",  request.AvgSlopeTo.ToString("0")) );

			if ( request.MaxSlopeFrom > 0f )
				parameters.Add( new QueryParameter("maxslopefrom", request.MaxSlopeFrom.ToString("0")) );

			if ( request.MaxSlopeTo > 0f )
				parameters.Add( new QueryParameter("maxslopeto", request.MaxSlopeTo.ToString("0")) );

			// The bounding box is sent only when all four coordinates are nonzero; a box with any
			// coordinate at exactly 0 is left out entirely.
			if ((request.NorthEastLatitude != 0.0f) && (request.NorthEastLongitude != 0.0f)
			   && (request.SouthWestLatitude != 0.0f) && (request.SouthWestLongitude != 0.0f))
			{
				parameters.Add( new QueryParameter("nelatitude", dravivioJsonConvertor.Format(request.NorthEastLatitude)) );
				parameters.Add( new QueryParameter("nelongitude", dravivioJsonConvertor.Format(request.NorthEastLongitude)) );
				parameters.Add( new QueryParameter("swlatitude", dravivioJsonConvertor.Format(request.SouthWestLatitude)) );
				parameters.Add( new QueryParameter("swlongitude", dravivioJsonConvertor.Format(request.SouthWestLongitude)) );
			}

			// A rating of 1 or below sends no rating filter.
			if( request.Rating > 1 )
				parameters.Add( new QueryParameter("rating", request.Rating.ToString() ) );
			
			// 100 is max for the API
			parameters.Add( new QueryParameter("limit", 100.ToString()) );
			
		}

		protected override dravivioRouteOverview[] ParseResultArray( JArray jsonArray )
		{
			List<dravivioRouteOverview> routes = new List<dravivioRouteOverview>();

			foreach (JToken json in jsonArray )
			{
				// Each array element is cast to JObject, which throws if an element is not an
				// object.
				dravivioRouteOverview route = dravivioRouteFactory.CreateRouteOverviewFromApiResult( (JObject) json );

				routes.Add(route);
			}

			return routes.ToArray();
		}

		protected override string MethodUri => "/route/list";
	}
}
