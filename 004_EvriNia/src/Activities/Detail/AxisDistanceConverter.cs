/*
 * WPF multi-value converter that turns an axis key and the graph view model's visibility flags
 * into a numeric offset for that axis. The first bound value must be the key string and the last
 * the StaticGraphViewModel. Any values in between are ignored, and keys not matched in the switch
 * yield 0.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace EvriNia.Activities.Detail
{
    public class AxisDistanceConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values[0].GetType() != typeof (string))
                throw new ArgumentException(string.Format("Expected string type as first argument, got {0}",
                    values[0].GetType()));

            // Types are compared exactly, so a subclass of StaticGraphViewModel is rejected as
            // well.
            if (values.Last().GetType() != typeof (StaticGraphViewModel))
                throw new ArgumentException(string.Format("Expected StaticGraphViewModel type as last argument, got {0}",
                    values.Last().GetType()));
            var key = (string) values[0];
            var masterViewModel = values.Last() as StaticGraphViewModel;


            double result = 0;

            switch (key)
            {
                case "power":
                    result = !masterViewModel.ShowSpeed ? 0 : 30;
                    break;
                case "pedalBalance":
                    // Example: with speed and power both shown the result is 55, with only one of
                    // them 30, and with neither 0.
                    if (!masterViewModel.ShowSpeed && !masterViewModel.ShowPower)
                    {
                        result = 0;
                        break;
                    }

                    result = masterViewModel.ShowSpeed && masterViewModel.ShowPower ? 55 : 30;

                    break;
                case "cadence":
                    result = masterViewModel.ShowHeart ? 30 : 0;
                    break;
            }


            return result;
        }
        /// <summary>
        /// Bindings using this converter must be one-way, since converting back throws.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
