// Stands in for Caliburn.Micro's ConventionManager: binds a named element of a view to the view-model
// property of the same name, on the element's usual property, with the app's validation and
// update-trigger hooks applied to two-way bindings.
using System;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Caliburn.Micro
{
    public static class ConventionManager
    {
        /// <summary>
        /// Empty by default here, unlike Caliburn.Micro, whose default turns on
        /// ValidatesOnExceptions and, for an IDataErrorInfo view model, ValidatesOnDataErrors.
        /// </summary>
        public static Action<Binding, Type, PropertyInfo> ApplyValidation = (binding, viewModelType, property) => { };

        /// <summary>
        /// Empty by default here, unlike Caliburn.Micro, whose default makes a TextBox Text binding
        /// update on PropertyChanged; here it keeps WPF's LostFocus default.
        /// </summary>
        public static Action<DependencyProperty, DependencyObject, Binding, PropertyInfo> ApplyUpdateSourceTrigger = (bindableProperty, element, binding, property) => { };

        internal static void BindProperty(FrameworkElement element, Type viewModelType, PropertyInfo property)
        {
            DependencyProperty target;
            bool canWrite = property.CanWrite && property.GetSetMethod() != null;
            if (element is TextBox)
            {
                target = TextBox.TextProperty;
            }
            else if (element is TextBlock)
            {
                target = TextBlock.TextProperty;
                canWrite = false;
            }
            else if (element is DatePicker)
            {
                target = DatePicker.SelectedDateProperty;
            }
            else if (element is ToggleButton)
            {
                target = ToggleButton.IsCheckedProperty;
            }
            else if (element is RangeBase)
            {
                target = RangeBase.ValueProperty;
            }
            else if (element is ItemsControl)
            {
                target = ItemsControl.ItemsSourceProperty;
                canWrite = false;
            }
            else if (element is ContentControl)
            {
                target = ContentControl.ContentProperty;
                canWrite = false;
            }
            else
            {
                target = FrameworkElement.DataContextProperty;
                canWrite = false;
            }

            var binding = new Binding(property.Name) { Mode = canWrite ? BindingMode.TwoWay : BindingMode.OneWay };
            if (target == ContentControl.ContentProperty)
            {
                // A view model shown in a ContentControl gets its view.
                binding.Converter = ViewForModelConverter.Instance;
                binding.ConverterParameter = element;
            }
            if (canWrite)
            {
                ApplyValidation(binding, viewModelType, property);
                ApplyUpdateSourceTrigger(target, element, binding, property);
            }
            // This overwrites a binding already set in XAML; Caliburn.Micro skips an element
            // already bound.
            element.SetBinding(target, binding);
        }

        private sealed class ViewForModelConverter : IValueConverter
        {
            public static readonly ViewForModelConverter Instance = new ViewForModelConverter();

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                if (value == null || value is UIElement || value is string || value.GetType().IsValueType)
                {
                    return value;
                }
                return ViewLocator.LocateForModel(value, (DependencyObject)parameter, null);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
    }
}
