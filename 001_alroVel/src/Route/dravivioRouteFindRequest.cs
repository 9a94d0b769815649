/*
 * Holds the filter values for a route search, which dravivioApiOperationRouteFind turns into query
 * parameters, treating zero, empty or null values as not set.
 */
namespace alroVel.Route
{
	public class dravivioRouteFindRequest
	{
		public int CategoryId { get; set; }
		/// <summary>
		/// The default of 1 is not sent, since only ratings above 1 become a parameter.
		/// </summary>
		public int Rating { get; set; } = 1;
		public float MaxSlopeTo { get; set; }
		public float MaxSlopeFrom { get; set; }
		public float AvgSlopeTo { get; set; }
		public float AvgSlopeFrom { get; set; }
		public double SouthWestLongitude { get; set; }
		public double SouthWestLatitude { get; set; }
		public double NorthEastLongitude { get; set; }
		public double NorthEastLatitude { get; set; }
		public float ClimbTo { get; set; }
		public float ClimbFrom { get; set; }
		public float LengthTo { get; set; }
		public float LengthFrom { get; set; }
		public bool IsCertified { get; set; }
		public bool HasVideo { get; set; }
		public string CountryCode { get; set; }
		public string Owner { get; set; }
		public string Name { get; set; }
	}
}
