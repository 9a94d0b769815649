/*
 * A multi-binding converter that takes a quantity, a metric number and a unit system, converts the
 * number to that system and formats it with the unit symbol. A binding slot that is not set leaves
 * its part null, and without both a quantity and a unit system the raw number is returned. The
 * converter parameter chooses the output: "nounit", a number of decimals, or a custom format
 * string.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using static alroVel.User.dravivioUser;
using EvriNia.Helper;

namespace EvriNia.Controls.Converters
{
    class UnitConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Exactly three bindings are required, in the order quantity, value, unit system.
            if (values.Length != 3)
            {
                throw NewArgumentException();
            }

            UnitHelper.Quantity? quantity = null;
            float? value = null;
            dravivioUserUnitSystem? unitSystem = null;
            try
            {
                var v = values[0];
                // A slot rejected by UIHelper.IsValueSet stays null rather than being cast.
                if (UIHelper.IsValueSet(v))
                {
                    quantity = (UnitHelper.Quantity)v;
                }
                var val = values[1];
                if (UIHelper.IsValueSet(val))
                {
                    value = System.Convert.ToSingle(val);
                }
                var u = values[2];
                if (UIHelper.IsValueSet(u))
                {
                    unitSystem = (dravivioUserUnitSystem)u;
                }
            }
            catch (InvalidCastException e)
            {
                // A wrong input type is rethrown as an ArgumentException that carries the cast
                // failure.
                throw NewArgumentException(e);
            }

            if (!quantity.HasValue || !unitSystem.HasValue)
            {
                // The value can itself be null here, which gives a null result.
                return value;
            }
            if (value.HasValue)
            {
                value = UnitHelper.ConvertUnitFromMetric(quantity.Value, value.Value, unitSystem.Value);
            }
            string s = parameter as string;
            if ("nounit" == s)
            {
                // "nounit" shows only the rounded number, so 12.4 gives "12"; a null value gives
                // an empty string.
                return string.Format("{0:0}", value);
            }
            return string.Format(GetFormat(parameter), value, UnitHelper.GetUnitSymbol(quantity.Value, unitSystem.Value));
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private ArgumentException NewArgumentException(Exception e = null)
        {
            return new ArgumentException("UnitConverter values must be: Quantity, value, dravivioUserUnitSystem", e);
        }

        private String GetFormat(object param)
        {
            // For example, 2 or "2" gives "{0:0.##} {1}" and 0 gives "{0:0} {1}". A non-numeric
            // string becomes the format itself, and anything else, a negative int included, gets
            // the whole-number default.
            int decimalNum = -1;
            if (param is int)
            {
                decimalNum = (int)param;
            }
            string s = param as string;
            if (param is string && !int.TryParse(s, out decimalNum))
            {
                decimalNum = -1;
            }
            if (decimalNum >= 0)
            {
                string decimals = decimalNum == 0 ? "" : "." + new string('#', decimalNum);
                return "{0:0" + decimals + "} {1}";
            }
            if (s != null)
            {
                return s;
            }
            return "{0:0} {1}";
        }
    }
}
