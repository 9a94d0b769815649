/*
 * Three WPF binding converters: enum to bool, bool negation, and an item's list position as text.
 * EnumToBooleanConverter's instance methods pass its Inverted and SetDefault settings to static
 * overloads, which check argument types and throw ArgumentException on a mismatch.
 * BooleanNegateConverter works the same in both directions and shares one lazily created instance.
 * ItemToIndexConverter formats an item's 1-based position in a list.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace EvriNia.Controls.Converters
{
    [ValueConversion(typeof(Enum), typeof(bool),
        ParameterType = typeof(System.Enum))]
    public class EnumToBooleanConverter : IValueConverter
    {
        private bool _inverted;
        private bool _setDefault;

        public bool Inverted { get => _inverted; set => _inverted = value; }
        public bool SetDefault { get => _setDefault; set => _setDefault = value; }

        public static bool Convert(Enum value, Enum expected)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            // When value.HasFlags() is true, HasFlag decides whether value contains every bit of
            // expected, so Read|Write against Read gives true. Otherwise plain equality decides.
            return (value.HasFlags())
                ? value.HasFlag(expected)
                : value.Equals(expected);
        }

        public static bool Convert(object value, Type targetType, object parameter,
            bool invert = false)
        {
            Enum val = value as Enum;
            Enum par = parameter as Enum;

            if (val == null)
                throw new ArgumentException("Value is not enumeration.", "value");

            if (targetType != typeof(bool) && targetType != typeof(bool?))
                throw new ArgumentException("Target type is not boolean.",
                    "targetType");

            if (par == null)
                throw new ArgumentException("Parameter is not enumeration.",
                    "parameter");

            // XOR with invert flips the result, so when invert is true a match gives false.
            return Convert(val, par) ^ invert;
        }

        public static object ConvertBack(object value, Type targetType, object parameter,
            bool invert = false, bool setDefault = false)
        {
            if (targetType == null || !typeof(Enum).IsAssignableFrom(targetType))
                throw new ArgumentException("Target type is not enumeration.",
                    "targetType");

            if (!(parameter is Enum))
                throw new ArgumentException("Parameter is not enumeration.",
                    "parameter");

            bool val;

            // A null value fails both type tests and throws.
            if (value is bool)
                val = (bool)value;
            else if (value is bool?)
                val = ((bool?)value).GetValueOrDefault();
            else throw new ArgumentException("Value is not boolean.", "value");

            // Used when the result is false: SetDefault gives the enum's zero value, and otherwise
            // Binding.DoNothing leaves the source unchanged.
            var targetValue = setDefault ? Enum.ToObject(targetType, 0)
                : Binding.DoNothing;

            // For example, with parameter Color.Red and no inversion, true returns Red, and false
            // returns DoNothing or the zero value.
            return (val ^ invert) ? parameter : targetValue;
        }

        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return Convert(value, targetType, parameter, _inverted);
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return ConvertBack(value, targetType, parameter, _inverted, _setDefault);
        }
    }

    [ValueConversion(typeof(bool?), typeof(bool?))]
    public class BooleanNegateConverter : IValueConverter
    {
        private static BooleanNegateConverter _instance;

        public static BooleanNegateConverter Instance
        {
            // Created on first access and then reused.
            get { return _instance ?? (_instance = new BooleanNegateConverter()); }
        }

        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // Null passes through as null, and a non-bool value gives UnsetValue so the binding
            // falls back.
            if (value == null)
            {
                return null;
            }
            if (!(value is bool))
            {
                return System.Windows.DependencyProperty.UnsetValue;
            }
            return !((bool)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // Negation is its own inverse, so converting back reuses Convert.
            return Convert(value, targetType, parameter, culture);
        }
    }

    public class ItemToIndexConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var item = values[0];
            var list = (System.Collections.IList)values[1];
            // IndexOf gives -1 for an item not in the list, producing "0. "; the first item gives
            // "1. ". values[1] must be an IList or the cast throws.
            var index = list.IndexOf(item) + 1;
            return $"{index}. ";
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

}
