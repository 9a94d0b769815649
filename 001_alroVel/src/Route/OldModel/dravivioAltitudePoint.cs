/*
 * Holds one point of an old-model track profile: altitude, lock flags and a key-point flag, on top
 * of the inherited distance and position, stored as XML attributes. Every setter that changes data
 * calls the inherited CallChange. Position, altitude and key-point changes set geoChanged before
 * those calls and clear it after them. Code running inside the calls therefore reads
 * GeometryChanging as true, and code outside them reads false.
 */
#region

using System;
using System.Xml.Serialization;

#endregion

namespace alroVel.Route.OldModel
{
	public sealed class AltitudePoint : TrackPoint, ICloneable
	{
		[XmlIgnore]
		public double RecordTime
		{
			get { return recTime; }
			set { recTime = value; }
		}

		[XmlIgnore]
		public bool GeometryChanging
		{
			get { return geoChanged; }
		}

		[XmlAttribute(AttributeName = "Alt")]
		public double Altitude
		{
			get { return altitude; }
			set
			{
				altitude = value;
				// Altitude raises only CallChange, not CallChangeGeometry, yet it still marks the
				// call as a geometry change through the flag.
				geoChanged = true;
				CallChange();
				geoChanged = false;
			}
		}

		[XmlAttribute("LockAlt")]
		public bool AltitudeLocked
		{
			get { return lockedAlt; }
			set
			{
				lockedAlt = value;
				CallChange();
			}
		}

		[XmlAttribute("LockDest")]
		public bool DistanceLocked
		{
			get { return lockedDist; }
			set
			{
				lockedDist = value;
				CallChange();
			}
		}

		[XmlAttribute(AttributeName = "Key")]
		public bool KeyPoint
		{
			get { return keyPoint; }
			set
			{
				if (keyPoint == value)
					return;
				keyPoint = value;
				// Only turning the flag on raises the geometry call. Turning it off raises
				// CallChange alone, and assigning the current value raises nothing.
				if (keyPoint)
				{
					geoChanged = true;
					CallChangeGeometry();
					CallChange();
					geoChanged = false;
				}
				else
					CallChange();
			}
		}

		public void SetGeomteryChangeEvent()
		{
			geoChanged = true;
			CallChangeGeometry();
			geoChanged = false;
		}

		[XmlAttribute(AttributeName = "Lat")]
		public override double Latitude
		{
			get { return latitude; }
			set
			{
				geoChanged = true;
				latitude = value;
				CallChange();
				CallChangeGeometry();
				geoChanged = false;
			}
		}

		public void SetLanLon(double lat, double lon, double alt)
		{
			latitude = lat;
			longitude = lon;
			altitude = alt;
			geoChanged = true;
			CallChange();
			CallChangeGeometry();
			geoChanged = false;
		}

		public override void SetLatLon(double lat, double lon)
		{
			latitude = lat;
			longitude = lon;
			geoChanged = true;
			CallChange();
			CallChangeGeometry();
			geoChanged = false;
		}

		[XmlAttribute(AttributeName = "Lng")]
		public override double Longitude
		{
			get { return longitude; }
			set
			{
				longitude = value;
				geoChanged = true;
				CallChange();
				CallChangeGeometry();
				geoChanged = false;
			}
		}

		public AltitudePoint()
		{
		}

		public AltitudePoint(double distance, double altitude) : base(distance)
		{
			this.altitude = altitude;
		}

		/// <summary>
		/// The initializer sets fields rather than going through setters, so the copy raises no
		/// change calls. lockedDist and recTime are left at their defaults.
		/// </summary>
		public override object Clone()
		{
			return new AltitudePoint(distance, altitude)
				{
					latitude = latitude,
					longitude = longitude,
					keyPoint = keyPoint,
					lockedAlt = lockedAlt
				};
		}

		public void RoundAltitude()
		{
			// Writes the field directly, so no change call fires; 123.456 becomes 123.46.
			altitude = Math.Round(altitude, 2);
		}

		private double recTime;
		public const double MaxAltitude = 10000;
		public const double MinAltitude = -1000;
		private double altitude;
		private bool keyPoint;
		private bool lockedAlt;
		private bool lockedDist;
		private bool geoChanged;
	}
}
