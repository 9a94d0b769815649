/*
 * Sets Caliburn.Micro's global hooks: logging goes through CaliburnMicroLogger, and bindings
 * created by convention get validation and PropertyChanged updates. The conventions are read when
 * bindings are created, so this must run before views are bound.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Caliburn.Micro;
using alroVel;

namespace EvriNia.Container
{
    static class CaliburnConfig
    {
        internal static void Configure()
        {
            LogManager.GetLog = type => new CaliburnMicroLogger(type);
            ConventionManager.ApplyValidation = (binding, viewModelType, property) =>
            {
                binding.NotifyOnValidationError = true;
                binding.ValidatesOnExceptions = true;
                binding.ValidatesOnDataErrors = true;
            };
            ConventionManager.ApplyUpdateSourceTrigger = (bindableProperty, element, binding, propertyInfo) =>
            {
                binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                if (element is TextBox)
                {
                    // In a TextBox, edits reach the source 200 ms after typing stops rather than
                    // on every keystroke.
                    binding.Delay = 200;
                }
            };
        }
    }
}
