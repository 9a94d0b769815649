/*
 * A markup converter that turns a string path into an image URI through UIImageHelper.GetImageUri
 * and passes non-string values through unchanged. If building the URI throws, the error is logged
 * and the original string is returned, so the binding still gets a value. It converts in one
 * direction only.
 */
using System;
using System.Globalization;
using System.Windows;
using MahApps.Metro.Converters;
using EvriNia.Helper;

namespace EvriNia.Controls.Converters
{
    public sealed class ToImageUriConverter : MarkupConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is string))
            {
                return value;
            }

            try
            {
                string str = (string)value;
                return UIImageHelper.GetImageUri(str);
            }
            catch (Exception ex)
            {
                alroVel.dravivioLogger.GetLogger(this).Error("Convert", ex);
                return value;
            }
        }

        protected override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
