using System;
using System.Globalization;
using System.Windows.Data;

namespace EvriNia.Controls.Converters
{
    /// <summary>
    /// A one-way value converter.
    /// </summary>
    public abstract class BaseValueConverter : IValueConverter
    {
        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
