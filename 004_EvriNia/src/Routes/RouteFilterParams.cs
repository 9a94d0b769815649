/*
 * Holds the four route filter criteria, keeps the rating within 0 to 5, and compares sets of
 * criteria by value so a caller can tell whether a set equals NoFilter.
 */
using System;

namespace EvriNia.Routes
{
	public class RouteFilterParams : IEquatable<RouteFilterParams>
	{
		private Distance _distance;
		private AverageGrade _averageGrade;
		private MaxGrade _maxGrade;
		private int _rating;

		/// <summary>
		/// Delegates to Equals, so == compares the criteria rather than references.
		/// </summary>
		public static bool operator ==(RouteFilterParams a, RouteFilterParams b)
		{
			return a.Equals(b);
		}
		public static bool operator !=(RouteFilterParams a, RouteFilterParams b)
		{
			return !(a.Equals(b));
		}

		public static RouteFilterParams NoFilter
		{
			// Returns a new mutable instance on each read. Rating 1 is the neutral threshold,
			// since FilterByRating accepts every route at 1 or below.
			get { return new RouteFilterParams(Distance.All, AverageGrade.All, MaxGrade.All, 1); }
		}

		public Distance Distance
		{
			get { return _distance; }
			set { _distance = value; }
		}
		public AverageGrade AverageGrade
		{
			get { return _averageGrade; }
			set { _averageGrade = value; }
		}
		public MaxGrade MaxGrade
		{
			get { return _maxGrade; }
			set { _maxGrade = value; }
		}
		public int Rating
		{
			get { return _rating; }
			set
			{
				if (value < 0 || value > 5)
					throw new ArgumentOutOfRangeException();

				_rating = value;
			}
		}

		public RouteFilterParams(Distance distance, AverageGrade averageGrade, MaxGrade maxGrade, int rating)
		{
			if (rating < 0 || rating > 5)
				throw new ArgumentOutOfRangeException("rating");

			_distance = distance;
			_averageGrade = averageGrade;
			_maxGrade = maxGrade;
			_rating = rating;
		}

		public override int GetHashCode()
		{
			// XOR of the four fields, consistent with Equals, so equal criteria give equal hashes.
			return _distance.GetHashCode() ^ _averageGrade.GetHashCode() ^ _maxGrade.GetHashCode() ^ _rating;
		}
		public bool Equals(RouteFilterParams other)
		{
			return
				_distance == other._distance &&
				_averageGrade == other._averageGrade &&
				_maxGrade == other._maxGrade &&
				_rating == other._rating;
		}
		public override bool Equals(object obj)
		{
			return (obj is RouteFilterParams) && Equals((RouteFilterParams)obj);
		}
	}
}
