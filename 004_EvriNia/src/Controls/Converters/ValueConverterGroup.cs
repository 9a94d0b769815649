/*
 * A list of converters that acts as one. Convert passes the value through each converter in list
 * order, and ConvertBack runs them in reverse order. Every step gets the same target type,
 * parameter and culture, and an empty group returns the value unchanged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace EvriNia.Controls.Converters
{
    public class ValueConverterGroup : List<System.Windows.Data.IValueConverter>, System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return this.Aggregate<IValueConverter, object>(value, (current, converter) => converter.Convert(current, targetType, parameter, culture));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return this.Reverse<IValueConverter>().Aggregate(value, (current, converter) => converter.ConvertBack(current, targetType, parameter, culture));
        }
    }
}
