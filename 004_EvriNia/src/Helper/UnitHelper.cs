/*
 * Converts measurements between the Metric and English unit systems and formats values for
 * display. Each Quantity maps to one factor: Metric to English divides by it, and English to
 * Metric multiplies. The formatting helpers pick m/km or ft/mi for distances, decimal prefixes for
 * plain counts and binary prefixes for bytes. They also render time spans as localized "ago"
 * strings or clock-style text.
 */
using alroVel.User;
using System;
using EvriNia.Controls;

namespace EvriNia.Helper
{
	public static class UnitHelper
	{
		/// <summary>
		/// Each factor is metric units per one English unit.
		/// </summary>
		private const float POUND_TO_KG = 0.45359236f;
		private const float MILE_TO_KILOMETER = 1.609344f;
		private const float FEET_TO_METER = 0.3048f;
		private const float INCH_TO_CM = 2.54f;
		public const float MPS_TO_KMPH = 3.6f;
		/// <summary>
		/// Feet per mile; the switch point from feet to miles in DistanceToStringAdvanced.
		/// </summary>
		private const float MILE_TO_FEET = 5280;
		/// <summary>
		/// 1024^3 = 1,073,741,824, which still fits in an int.
		/// </summary>
		private const int BYTE_TO_GB = 1024 * 1024 * 1024;

		/// <summary>
		/// Decimal prefixes for ConvertUnitsToHuman; index i means the value was divided by 1000 i
		/// times.
		/// </summary>
		private static readonly string[] MULTIPLE_UNITS = { "", "k", "M", "G", "T" };
		private static readonly string[] BYTE_UNITS = { "B", "KB", "MB", "GB" };

		public enum Quantity
		{
			Weight,
			LengthKm,
			LengthM,
			LengthCm,
			SpeedKmph,
		}

		public static float ConvertUnit(Quantity quantity, float val, 
			dravivioUser.dravivioUserUnitSystem unitFrom, dravivioUser.dravivioUserUnitSystem unitTo)
		{
			return ConvertUnit(val, GetQuantityCoeficient(quantity), unitFrom, unitTo);
		}
		public static float ConvertUnitFromMetric(Quantity quantity, float val,
			dravivioUser.dravivioUserUnitSystem unitTo)
		{
			return ConvertUnit(val, GetQuantityCoeficient(quantity), 
				dravivioUser.dravivioUserUnitSystem.Metric, unitTo);
		}
		public static float ConvertUnitToMetric(Quantity quantity, float val,
			dravivioUser.dravivioUserUnitSystem unitFrom)
		{
			return ConvertUnit(val, GetQuantityCoeficient(quantity), 
				unitFrom, dravivioUser.dravivioUserUnitSystem.Metric);
		}

		/// <summary>
		/// SpeedKmph reuses the mile factor because mi/h to km/h scales like miles to kilometres:
		/// 60 mi/h becomes 60 × 1.609344 ≈ 96.56 km/h.
		/// </summary>
		private static float GetQuantityCoeficient(Quantity quantity)
		{
			switch (quantity)
			{
				case Quantity.Weight:
					return POUND_TO_KG;
				case Quantity.LengthKm:
					return MILE_TO_KILOMETER;
				case Quantity.LengthM:
					return FEET_TO_METER;
				case Quantity.LengthCm:
					return INCH_TO_CM;
				case Quantity.SpeedKmph:
					return MILE_TO_KILOMETER;
				default:
					throw new ArgumentException("quantity " + quantity);
			}
		}
		private static float ConvertUnit(float val, float coef,
			dravivioUser.dravivioUserUnitSystem unitFrom, dravivioUser.dravivioUserUnitSystem unitTo)
		{
			// Equal systems pass the value through; any pair other than Metric/English in either
			// direction throws.
			if (unitFrom == unitTo) return val;
			if (unitFrom == dravivioUser.dravivioUserUnitSystem.Metric && unitTo == dravivioUser.dravivioUserUnitSystem.English)
				return val / coef;
			if (unitFrom == dravivioUser.dravivioUserUnitSystem.English && unitTo == dravivioUser.dravivioUserUnitSystem.Metric)
				return val * coef;
			throw new ArgumentException("unknown units from " + unitFrom + " to " + unitTo);
		}

		public static string GetUnitSymbol(Quantity quantity, dravivioUser.dravivioUserUnitSystem unit)
		{
			switch (quantity)
			{
				case Quantity.Weight:
					return GetUnitSymbol(unit, "kg", "lb");
				case Quantity.LengthKm:
					return GetUnitSymbol(unit, "km", "mi");
				case Quantity.LengthM:
					return GetUnitSymbol(unit, "m", "ft");
				case Quantity.LengthCm:
					return GetUnitSymbol(unit, "cm", "in");
				case Quantity.SpeedKmph:
					return GetUnitSymbol(unit, "km/h", "mi/h");
				default:
					throw new ArgumentException("quantity " + quantity);
			}
		}

		private static string GetUnitSymbol(dravivioUser.dravivioUserUnitSystem unit, string metric, string english)
		{
			switch (unit)
			{
				case dravivioUser.dravivioUserUnitSystem.Metric: return metric;
				case dravivioUser.dravivioUserUnitSystem.English: return english;
				default:
					throw new ArgumentException("unit " + unit);
			}
		}

		/// <summary>
		/// Takes val in metres. Metric switches to km at 1000/divideBy: 1500 gives "1.5 km", and
		/// with divideBy 2 the threshold is 500, so 600 gives "0.6 km".
		/// </summary>
		public static string DistanceToStringAdvanced(float val, dravivioUser.dravivioUserUnitSystem unit, float divideBy = 1)
		{
			Quantity units = Quantity.LengthM;

			if (unit == dravivioUser.dravivioUserUnitSystem.Metric)
			{
				if (Math.Abs(val) >= 1000 / divideBy)
				{
					val /= 1000;
					units = Quantity.LengthKm;
				}
			}
			else
			{
				// English first converts metres to feet, then switches to miles at 5280/divideBy:
				// 2000 m is about 6561.7 ft, above 5280, so it prints "1.2 mi".
				val = ConvertUnitFromMetric(units, val, unit);
				if (Math.Abs(val) >= MILE_TO_FEET / divideBy)
				{
					val /= MILE_TO_FEET;
					units = Quantity.LengthKm;
				}
			}

			// Whole numbers for m and ft, one optional decimal for km and mi.
			string round = units == Quantity.LengthM ? "0" : "0.#";
			return string.Format("{0:" + round + "} {1}", val, GetUnitSymbol(units, unit));
		}

		public static float ConvertMpsToKpmh(float mps)
		{
			return mps * MPS_TO_KMPH;
		}

        /// <summary>
        /// 1,500,000 with symbol "B" gives "1.5 MB"; 950 with no symbol formats as "950 " and Trim
        /// removes the space. Values beyond the T range stay in T.
        /// </summary>
        public static string ConvertUnitsToHuman(double units, String symbol = null)
        {
            int i = 0;
            while (units >= 1000 && i + 1 < MULTIPLE_UNITS.Length)
            {
                units /= 1000;
                ++i;
            }
            return String.Format("{0:0.#} {1}{2}", units, MULTIPLE_UNITS[i], symbol).Trim();
        }

        public static float ConvertByteToGb(this Int64 bytes)
        {
            return ((float) bytes) / BYTE_TO_GB;
        }
        /// <summary>
        /// Divides by 1024 at most three times: 1536 gives "1.5 KB", and anything past GB stays in
        /// GB.
        /// </summary>
        public static string ConvertByteToHuman(Double bytes)
        {
            int i = 0;
            while (bytes >= 1024 && i + 1 < BYTE_UNITS.Length)
            {
                bytes /= 1024;
                ++i;
            }
            return String.Format("{0:0.#} {1}", bytes, BYTE_UNITS[i]);
        }

        /// <summary>
        /// Checks the Days, Hours and Minutes components, not totals, from largest down. 1 day 5
        /// hours gives ago1Day, and 3 hours gives agoHours with 3. Anything under 2 minutes, zero
        /// included, gives ago1Minute.
        /// </summary>
        public static string TimeSpanAgo(TimeSpan ts)
        {
            if (ts.Days > 1)
                return String.Format(Properties.Resources.agoDays, ts.Days);
            if (ts.Days == 1)
                return Properties.Resources.ago1Day;

            if (ts.Hours > 1)
                return String.Format(Properties.Resources.agoHours, ts.Hours);
            if (ts.Hours == 1)
                return Properties.Resources.ago1Hour;

            if (ts.Minutes > 1)
                return String.Format(Properties.Resources.agoMinutes, ts.Minutes);
            return Properties.Resources.ago1Minute;
        }

        public static string TimeSpanStr(TimeSpan ts)
        {
            // Under a day, 1 h 2 min 3 s prints "01:02:03"; otherwise the day count is prefixed,
            // as in "2.01:02:03".
            if (ts.TotalDays < 1)
                return ts.ToString(@"hh\:mm\:ss");

            return ts.ToString(@"d\.hh\:mm\:ss");
        }
    }
}
