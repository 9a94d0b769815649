/*
 * An obsolete converter that maps a bool selection state to a brush from the application
 * resources, with the parameter choosing which pair of brushes is used. The value must be a boxed
 * bool or the cast throws, and FindResource throws when a key is missing.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Caliburn.Micro;

using static alroVel.User.dravivioUser;
using EvriNia.Helper;

namespace EvriNia.Controls.Converters
{
    [Obsolete("see SelectionButton")]
    public class SelectedToColourConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // With "icon", unselected is black and selected is white; with "name", blue and white.
            // Any other parameter gives inactive-tab and window background, and no parameter gives
            // white and blue.
            if (parameter != null)
            {
                if (parameter.ToString().Equals("icon"))
                {
                    if (!(bool)value)
                    {
                        return Application.Current.FindResource("VTBlackBrush") as Brush;
                    }
                    return Application.Current.FindResource("VTWhiteBrush") as Brush;
                }
                else if (parameter.ToString().Equals("name"))
                {
                    if (!(bool)value)
                    {
                        return Application.Current.FindResource("VTBlueBrush") as Brush;
                    }
                    return Application.Current.FindResource("VTWhiteBrush") as Brush;
                }
                else
                {
                    if (!(bool)value)
                    {
                        return Application.Current.FindResource("VTInactiveTabBrush") as Brush;
                    }
                    return Application.Current.FindResource("WindowBackgroundBrush") as Brush;
                }
            }
            else
            {
                if (!(bool)value)
                {
                    return Application.Current.FindResource("VTWhiteBrush") as Brush;
                }
                return Application.Current.FindResource("VTBlueBrush") as Brush;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Works one way only; converting back throws.
            throw new NotImplementedException();
        }
    }
}
