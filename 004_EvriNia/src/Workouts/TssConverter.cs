/*
 * Display converter for a float TSS bound: zero or negative shows the "all" resource text, and
 * positive values are returned unchanged as the float.
 */
using System;
using EvriNia.Controls.Converters;

namespace EvriNia.Workouts
{
    public class TssConverter : BaseValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            float v = (float)value;
            if(v <= 0)
            {
                return Properties.Resources.txtAll;
            }
            else
            {
                return v;
            }
        }
    }
}
