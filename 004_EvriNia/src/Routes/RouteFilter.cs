/*
 * Decides whether a route overview passes distance, average-grade, maximum-grade and rating
 * filters, and orders route sequences by a chosen key. Each static predicate tests one criterion,
 * and the instance Filter combines them using the held RouteFilterParams. The sequence overload
 * filters first and then sorts. The unit system for distance is a static field set only by the
 * constructor that takes parameters, and it is shared by every instance and by the static calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using alroVel;
using alroVel.Route;
using alroVel.User;

namespace EvriNia.Routes
{
	public class RouteFilter
	{
		private RouteFilterParams _params;
		private static dravivioUser.dravivioUserUnitSystem _unitSystem;
		public RouteFilterParams Params
		{
			get { return _params; }
			set { _params = value; }
		}

		public RouteFilter()
		{
			_params = RouteFilterParams.NoFilter;
		}
		public RouteFilter(RouteFilterParams initParams)
		{
			_unitSystem = IoC.Get<dravivioApplicationBackend>().LoggedUser.UnitSystem;
			_params = initParams;
		}

		public static bool FilterByDistance(dravivioRouteOverview route, Distance distance)
		{
			// Bucket limits are in the user's unit while LengthKm is in km, so limits are scaled:
			// for imperial users Ten accepts up to 16.0934 km, and a 15 km route passes.
			var distanceRate = _unitSystem == dravivioUser.dravivioUserUnitSystem.Metric ? 1 : 1.60934f; // 1 mi = 1.60934 km
			// Buckets are half-open ranges (lower, upper], so each length falls into exactly one
			// bucket besides All.
			switch (distance)
			{
				case Distance.All:
					return true;
				case Distance.Ten:
					return route.LengthKm <= 10 * distanceRate;
				case Distance.Twenty:
					return route.LengthKm > 10 * distanceRate && route.LengthKm <= 20 * distanceRate;
				case Distance.Thirty:
					return route.LengthKm > 20 * distanceRate && route.LengthKm <= 30 * distanceRate;
				case Distance.Fifty:
					return route.LengthKm > 30 * distanceRate && route.LengthKm <= 50 * distanceRate;
				case Distance.SeventyFive:
					return route.LengthKm > 50 * distanceRate && route.LengthKm <= 75 * distanceRate;
				case Distance.Hundred:
					return route.LengthKm > 75 * distanceRate && route.LengthKm <= 100 * distanceRate;
				case Distance.AboveHundred:
					return route.LengthKm > 100 * distanceRate;
				default:
					throw new ArgumentOutOfRangeException("distance");
			}
		}
		public static bool FilterByAverageGrade(dravivioRouteOverview route, AverageGrade averageGrade)
		{
			// These use the same (lower, upper] buckets as distance, on AverageSlope and with no
			// unit scaling, so a slope of exactly 5 falls in Five, not Seven.
			switch (averageGrade)
			{
				case AverageGrade.All:
					return true;
				case AverageGrade.Three:
					return route.AverageSlope <= 3;
				case AverageGrade.Five:
					return route.AverageSlope > 3 && route.AverageSlope <= 5;
				case AverageGrade.Seven:
					return route.AverageSlope > 5 && route.AverageSlope <= 7;
				case AverageGrade.Ten:
					return route.AverageSlope > 7 && route.AverageSlope <= 10;
				case AverageGrade.AboveTen:
					return route.AverageSlope > 10;
				default:
					throw new ArgumentOutOfRangeException("averageGrade");
			}
		}
		public static bool FilterByMaxGrade(dravivioRouteOverview route, MaxGrade maxGrade)
		{
			switch (maxGrade)
			{
				case MaxGrade.All:
					return true;
				case MaxGrade.Five:
					return route.MaxSlope <= 5;
				case MaxGrade.Ten:
					return route.MaxSlope > 5 && route.MaxSlope <= 10;
				case MaxGrade.Fifteen:
					return route.MaxSlope > 10 && route.MaxSlope <= 15;
				case MaxGrade.Twenty:
					return route.MaxSlope > 15 && route.MaxSlope <= 20;
				case MaxGrade.AboveTwenty:
					return route.MaxSlope > 20;
				default:
					throw new ArgumentOutOfRangeException("maxGrade");
			}
		}
		public static bool FilterByRating(dravivioRouteOverview route, int rating)
		{
			if (rating < 0 || rating > 5)
				throw new ArgumentOutOfRangeException("rating");

			// Ratings 0 and 1 accept every route; above that, the route's rating must reach the
			// threshold, so a threshold of 3 rejects 2.5 and accepts 3.
			return rating <= 1 || !(route.Rating < rating);
		}

		public static IEnumerable<dravivioRouteOverview> Sort(IEnumerable<dravivioRouteOverview> routes, SortedBy sortedBy)
		{
			// Returns a deferred LINQ ordering, so callers materialise it. Rating sorts highest
			// first and the other keys ascending.
			switch (sortedBy)
			{
				case SortedBy.Name:
					return routes.OrderBy(r => r.Name);
				case SortedBy.Distance:
					return routes.OrderBy(r => r.Length);
				case SortedBy.Rating:
					return routes.OrderByDescending(r => r.Rating);
				case SortedBy.Author:
					return routes.OrderBy(r => r.OwnerUserName);
				default:
					throw new ArgumentOutOfRangeException("sortedBy");
			}
		}

		public bool Filter(dravivioRouteOverview route)
		{
			return
				FilterByDistance(route, _params.Distance) &&
				FilterByAverageGrade(route, _params.AverageGrade) &&
				FilterByMaxGrade(route, _params.MaxGrade) &&
				FilterByRating(route, _params.Rating);
		}
		public IEnumerable<dravivioRouteOverview> Filter(IEnumerable<dravivioRouteOverview> routes, SortedBy sortedBy)
		{
			// Compared by value through the == overload in RouteFilterParams. NoFilter returns a
			// new instance each time, so reference equality would never match.
			return _params == RouteFilterParams.NoFilter ?
				Sort(routes, sortedBy) :
				Sort(routes.Where(Filter), sortedBy);
		}
	}
}
