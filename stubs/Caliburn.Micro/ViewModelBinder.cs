// Stands in for Caliburn.Micro's ViewModelBinder and its x:Name conventions: the view gets the view model
// as DataContext, each named element is bound to the view-model property of its name (see ConventionManager)
// or, for a button or menu item, calls the view-model method of its name on Click (enabled by a
// Can<Name> property where there is one); an IViewAware view model is told its view.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Caliburn.Micro
{
    public static class ViewModelBinder
    {
        private static readonly DependencyProperty ConventionsAppliedProperty =
            DependencyProperty.RegisterAttached("ConventionsApplied", typeof(bool), typeof(ViewModelBinder), new PropertyMetadata(false));

        public static void Bind(object viewModel, DependencyObject view, object context)
        {
            LogManager.GetLog(typeof(ViewModelBinder)).Info("Binding {0} and {1}.", view, viewModel);
            var element = view as FrameworkElement;
            if (element != null)
            {
                element.DataContext = viewModel;
                // A view bound before its InitializeComponent has no names yet: apply the conventions once it loads.
                var names = NameScope.GetNameScope(element) as ICollection<KeyValuePair<string, object>>;
                if (element.IsLoaded || (names != null && names.Count > 0))
                {
                    ApplyConventions(element);
                }
                else
                {
                    RoutedEventHandler onLoaded = null;
                    onLoaded = (sender, e) =>
                    {
                        element.Loaded -= onLoaded;
                        ApplyConventions(element);
                    };
                    element.Loaded += onLoaded;
                }
            }
            (viewModel as IViewAware)?.AttachView(view, context);
        }

        private static void ApplyConventions(FrameworkElement view)
        {
            var names = NameScope.GetNameScope(view) as IEnumerable<KeyValuePair<string, object>>;
            if (names == null || view.DataContext == null || (bool)view.GetValue(ConventionsAppliedProperty))
            {
                return;
            }
            view.SetValue(ConventionsAppliedProperty, true);
            Type viewModelType = view.DataContext.GetType();
            ILog log = LogManager.GetLog(typeof(ViewModelBinder));
            foreach (KeyValuePair<string, object> name in new List<KeyValuePair<string, object>>(names))
            {
                var element = name.Value as FrameworkElement;
                if (element == null)
                {
                    continue;
                }
                // Only parameterless methods match here, unlike Caliburn.Micro, which also binds
                // methods with parameters, filling each from the element or special value of its
                // name.
                MethodInfo method = viewModelType.GetMethod(name.Key, BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null);
                if (method != null && (element is ButtonBase || element is MenuItem))
                {
                    BindAction(view, element, method, viewModelType);
                    log.Info("Action convention applied: {0}.", name.Key);
                    continue;
                }
                // Names match top-level properties only; Caliburn.Micro also reads underscores as
                // property paths, so Customer_Name binds Customer.Name.
                PropertyInfo property = viewModelType.GetProperty(name.Key, BindingFlags.Public | BindingFlags.Instance);
                if (property != null)
                {
                    ConventionManager.BindProperty(element, viewModelType, property);
                    log.Info("Binding convention applied: {0}.", name.Key);
                }
            }
        }

        private static void BindAction(FrameworkElement view, FrameworkElement element, MethodInfo method, Type viewModelType)
        {
            RoutedEvent click = element is MenuItem ? MenuItem.ClickEvent : ButtonBase.ClickEvent;
            element.AddHandler(click, new RoutedEventHandler((sender, e) =>
            {
                if (e.OriginalSource != element)
                {
                    return;
                }
                try
                {
                    method.Invoke(view.DataContext, null);
                }
                catch (TargetInvocationException ex)
                {
                    ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                }
            }));
            // Only a Can<Name> property guards the action here; Caliburn.Micro also accepts a
            // Can<Name> method.
            if (viewModelType.GetProperty("Can" + method.Name, BindingFlags.Public | BindingFlags.Instance) != null)
            {
                element.SetBinding(UIElement.IsEnabledProperty, new Binding("Can" + method.Name) { Mode = BindingMode.OneWay });
            }
        }
    }
}
