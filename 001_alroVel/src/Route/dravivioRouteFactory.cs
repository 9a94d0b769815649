/*
 * Converts API JSON into route objects. CreateRouteOverviewFromApiResult maps scalar fields, the
 * certification string and an optional location into a dravivioRouteOverview.
 * CreateRouteFromApiResult wraps that overview in a dravivioRoute, marks it as just synchronized,
 * sets the record times and parses the geometry and video point arrays with the two private point
 * builders.
 */
using System;
using System.Collections.Generic;

using log4net;
using Newtonsoft.Json.Linq;
using alroVel.Api;
using alroVel.Route.RoutePoint;

namespace alroVel.Route
{
	public class dravivioRouteFactory
	{
		public static dravivioRouteOverview CreateRouteOverviewFromApiResult(JObject json )
		{
			dravivioRouteOverview routeOverview = new dravivioRouteOverview();

			routeOverview.ID = (int)json.GetInt("id");
			routeOverview.Name = json.GetString("name");
			routeOverview.CountryCode = json.GetString("countrycode");

			// OwnerId is assigned from GetInt without the cast that ID uses.
			routeOverview.OwnerId = json.GetInt("ownerid");
			routeOverview.OwnerUserName = json.GetString("owner");

			routeOverview.Length = json.GetFloat("length");
			routeOverview.UpClimb = json.GetInt("upclimb");
			routeOverview.MaxSlope = json.GetFloat("maxslope");
			routeOverview.AverageSlope = json.GetFloat("avgslope");

			routeOverview.VideoURL = json.GetString("video");
			routeOverview.VideoSize = json.GetLong("videosize");

			//Video HD  
			routeOverview.VideoHdURL = json.GetString("videourlhd");
			routeOverview.VideoHdSize = json.GetLong("videosizehd");

			routeOverview.VideoScreenURL = json.GetString("videoscreen");

			routeOverview.ProfileURL = json.GetString("profile");

			routeOverview.ARFileUrl = json.GetString("arfileurl");

			routeOverview.VideoSizeAR = json.GetLong("videosizedesktop_ar");

			//Video HD AR
			routeOverview.VideoHdSizeAR = json.GetLong("videosizehd_ar");

			routeOverview.PromoPictureUrl  = json.GetString("promo_picture_url");
			routeOverview.IsFavourite = json.GetBool("favourite");

			routeOverview.VideoStreamRequired = json.GetBool("videostreaming");

			string certification = json.GetString("certification");
			// The certification maps from premium=4 down to new=0. Any other or missing string
			// leaves Certification at its current value.
			switch (certification)
			{
				case "premium":    routeOverview.Certification = 4; break;
				case "certified":  routeOverview.Certification = 3; break;
				case "verified":   routeOverview.Certification = 2; break;
				case "poor":       routeOverview.Certification = 1; break;
				case "new":        routeOverview.Certification = 0; break;
			}

			routeOverview.Rating = json.GetInt("rating");

			// The location object is optional; when it is absent, Latitude and Longitude keep
			// their defaults.
			JObject location = json["location"] as JObject;
			if(location != null)
			{
				routeOverview.Latitude = location.GetFloat("latitude");
				routeOverview.Longitude = location.GetFloat("longitude");
			}

			return routeOverview;
		}

		public static dravivioRoute CreateRouteFromApiResult(JObject json)
		{
			dravivioRoute route = new dravivioRoute(dravivioRouteFactory.CreateRouteOverviewFromApiResult(json));
			// The timestamp is set right after creation, so a route built from a fresh API result
			// counts as synchronized now.
			route.SetLastSynchronizationTimestamp();

			int overallTime = json.GetInt("record");
			int userTime = json.GetInt("userrecord");

			// Record times arrive in milliseconds; for example, 3723000 becomes 1 h 2 min 3 s.
			route.UserRecordTime = TimeSpan.FromMilliseconds(userTime);
			route.OverallRecordTime = TimeSpan.FromMilliseconds(overallTime);

			// Each element of the geometry array becomes one point through
			// CreateGeometryPointFromApiResult, and the points are appended in array order.
			List<dravivioRouteGeometryPoint> geometryPoints = (json["geometry"] as JArray).ParseList(CreateGeometryPointFromApiResult);
			route.GeometryPoints.AddRange(geometryPoints);

			List<dravivioRouteVideoPoint> videoPoints = (json["videopoints"] as JArray).ParseList(CreateVideoPointFromApiResult);
			route.VideoPoints.AddRange(videoPoints);

			return route;
		}

		private static dravivioRouteGeometryPoint CreateGeometryPointFromApiResult( JObject json )
		{
			return new dravivioRouteGeometryPoint
		    {
			    Distance = json.GetDouble("distance"),
			    Latitude = json.GetDouble("latitude"),
			    Longitude = json.GetDouble("longitude"),
			    Altitude = json.GetDouble("altitude")
		    };
		}

		/// <summary>
		/// A video point pairs a distance along the route with a time in the video.
		/// </summary>
		private static dravivioRouteVideoPoint CreateVideoPointFromApiResult( JObject json )
		{
			return new dravivioRouteVideoPoint
		    {
			    Distance = json.GetDouble("distance"),
			    VideoTime = json.GetDouble("videotime")
		    };
		}
	}
}
