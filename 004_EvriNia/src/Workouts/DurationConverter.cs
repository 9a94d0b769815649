/*
 * Turns a float duration into display text: zero or negative shows the "all" resource text, and
 * positive values get an m or h suffix.
 */
using System;
using System.Globalization;
using EvriNia.Controls.Converters;

namespace EvriNia.Workouts
{
    public class DurationConverter : BaseValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            float v = (float)value;
            if(v <= 0)
            {
                return Properties.Resources.txtAll;
            }
            else
            {
                // Values under 60 print unchanged with "m", and larger ones are divided by 60 with
                // "h": 45 gives "45 m" and 90 gives "1.5 h".
                return string.Format("{0} {1}",
                    v < 60 ? v : v / 60,
                    v < 60 ? "m" : "h");
            }
        }
    }
}
