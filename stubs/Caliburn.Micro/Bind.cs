// Stands in for Caliburn.Micro's Bind: binds a view model to a view that was created by hand.
using System.Windows;

namespace Caliburn.Micro
{
    public static class Bind
    {
        public static void SetModelWithoutContext(DependencyObject view, object model)
        {
            ViewModelBinder.Bind(model, view, null);
        }
    }
}
