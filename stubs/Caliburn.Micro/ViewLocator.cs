// Stands in for Caliburn.Micro's ViewLocator: finds the view of a view model by name
// (Foo.BarViewModel -> Foo.BarView in the view model's assembly), creates and binds it.
using System;
using System.Windows;

namespace Caliburn.Micro
{
    public static class ViewLocator
    {
        /// <summary>The view for the model: the one already attached to it if it is free, else a new one bound to it;
        /// the model itself when it has no view.</summary>
        public static object LocateForModel(object model, DependencyObject displayLocation, object context)
        {
            var attached = (model as IViewAware)?.GetView() as FrameworkElement;
            if (attached != null && (attached.Parent == null || attached.Parent == displayLocation))
            {
                return attached;
            }

            Type modelType = model.GetType();
            string name = modelType.FullName;
            Type viewType = name.EndsWith("ViewModel") ? modelType.Assembly.GetType(name.Substring(0, name.Length - "Model".Length)) : null;
            if (viewType == null)
            {
                LogManager.GetLog(typeof(ViewLocator)).Warn("View not found for {0}.", name);
                return model;
            }

            object view;
            try
            {
                view = Activator.CreateInstance(viewType);
            }
            catch (Exception ex)
            {
                LogManager.GetLog(typeof(ViewLocator)).Error(ex);
                return model;
            }
            ViewModelBinder.Bind(model, (DependencyObject)view, context);
            return view;
        }
    }
}
