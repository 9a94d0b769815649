/*
 * Converters that show a positive metric float in the logged-in user's unit system, and show the
 * localized txtAll text for zero or less. Each subclass only chooses the quantity. The base reads
 * the logged-in user on every conversion and falls back to metric when nobody is logged in.
 */
using System;
using System.Globalization;
using static alroVel.User.dravivioUser;
using EvriNia.Helper;
using EvriNia.Properties;

namespace EvriNia.Controls.Converters
{
    public abstract class QuantityToStringConverterBase : BaseValueConverter
    {
        public abstract UnitHelper.Quantity Quantity { get; }

        private static string GetString(float value, UnitHelper.Quantity quantity)
        {
            // Zero and negative values are both shown as Resources.txtAll.
            if (value <= 0)
            {
                return Resources.txtAll;
            }
            var logged = Caliburn.Micro.IoC.Get<alroVel.dravivioApplicationBackend>().LoggedUser;
            var unitSystem = logged == null ? dravivioUserUnitSystem.Metric : logged.UnitSystem;
            float uValue = UnitHelper.ConvertUnitFromMetric(quantity, value, unitSystem);
            string uSymbol = UnitHelper.GetUnitSymbol(quantity, unitSystem);
            // Rounds to a whole number, so 12.6 is shown as "13" followed by the unit symbol.
            return string.Format("{0:0} {1}", uValue, uSymbol);
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed float; a boxed double or int throws on this unboxing cast.
            return GetString((float)value, Quantity);
        }
    }

    public class LengthKmToStringConverter : QuantityToStringConverterBase
    {
        public override UnitHelper.Quantity Quantity
        {
            get { return UnitHelper.Quantity.LengthKm; }
        }
    }

    public class LengthMToStringConverter : QuantityToStringConverterBase
    {
        public override UnitHelper.Quantity Quantity
        {
            get { return UnitHelper.Quantity.LengthM; }
        }
    }

    public class PercentConverter : BaseValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            float gradient = (float)value;
            if (gradient <= 0)
            {
                return Resources.txtAll;
            }
            // No rounding is applied: the float's default text is followed by " %".
            return string.Format("{0} %", gradient);
        }
    }
}
