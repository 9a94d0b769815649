/*
 * Turns a month number from 1 to 12 into its name in the current UI culture, title-cased; any
 * other number throws.
 */
using System;

namespace EvriNia.Helper
{
	public static class DateHelper
	{
		public static string GetMonthName(int month)
		{
			if(month < 1 || month > 12)
				throw new ArgumentOutOfRangeException("Month is not valid");

			string name = CultureHelper.Current.DateTimeFormat.GetMonthName(month);
			name = CultureHelper.Current.TextInfo.ToTitleCase(name);

			return name;
		}
	}
}
