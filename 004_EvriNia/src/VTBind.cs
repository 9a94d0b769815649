using System;
using System.Collections.Generic;
using System.Windows;
using Caliburn.Micro;

namespace EvriNia
{
    /// <summary>
    /// Binds views to their view models. A view gets the model it is given, the model set as its DataContext,
    /// or, for a view named XView, an XViewModel from the container: when it loads or when its model is asked for.
    /// The names of the view are bound to the model by Caliburn's conventions, and a <see cref="ViewModelBase"/>
    /// is loaded and unloaded with its view.
    /// </summary>
    public static class VTBind
    {
        /// <summary>
        /// The model the view was bound to, read again when the view unloads.
        /// </summary>
        private static readonly DependencyProperty ModelProperty =
            DependencyProperty.RegisterAttached("Model", typeof(object), typeof(VTBind), new PropertyMetadata(null));

        /// <summary>
        /// Set to true on the root of a view's XAML, the view gets its model while it is being created.
        /// </summary>
        public static readonly DependencyProperty AutoBindProperty =
            DependencyProperty.RegisterAttached("AutoBind", typeof(bool), typeof(VTBind), new PropertyMetadata(false, AutoBind_Changed));

        private static readonly Dictionary<Type, Type> _modelTypes = new Dictionary<Type, Type>();

        /// <summary>
        /// Class handlers see Loaded and Unloaded of every FrameworkElement once VTBind is first
        /// used.
        /// </summary>
        static VTBind()
        {
            EventManager.RegisterClassHandler(typeof(FrameworkElement), FrameworkElement.LoadedEvent, new RoutedEventHandler(View_Loaded));
            EventManager.RegisterClassHandler(typeof(FrameworkElement), FrameworkElement.UnloadedEvent, new RoutedEventHandler(View_Unloaded));
        }

        public static bool GetAutoBind(DependencyObject view)
        {
            return (bool)view.GetValue(AutoBindProperty);
        }

        public static void SetAutoBind(DependencyObject view, bool value)
        {
            view.SetValue(AutoBindProperty, value);
        }

        public static void BindModel(this FrameworkElement view, object model)
        {
            // The model is stored first; if the view has already loaded, its Loaded event has
            // passed, so the model is loaded here.
            EnsureLoading(view, model);
            ViewModelBinder.Bind(model, view, null);
        }

        /// <summary>
        /// The model loads and unloads with the view (which is bound to it already).
        /// </summary>
        public static void EnsureLoading(this FrameworkElement view, object model)
        {
            view.SetValue(ModelProperty, model);
            if (view.IsLoaded)
                (model as ViewModelBase)?.Load();
        }

        public static object GetBindModel(this FrameworkElement view)
        {
            object model = view.GetValue(ModelProperty);
            if (model != null)
                return model;

            // Only a locally set DataContext counts as given; an inherited one or a binding
            // expression does not.
            model = view.ReadLocalValue(FrameworkElement.DataContextProperty);
            if (model == DependencyProperty.UnsetValue || model is Expression)
            {
                Type modelType = GetModelType(view.GetType());
                if (modelType == null)
                    return null;
                // An inherited DataContext is reused if it has the model type; otherwise the
                // container supplies one.
                model = modelType.IsInstanceOfType(view.DataContext) ? view.DataContext : IoC.GetInstance(modelType, null);
            }
            else if (!(model is PropertyChangedBase))
            {
                return null;
            }
            if (model != null)
                BindModel(view, model);
            return model;
        }

        public static T GetBindModel<T>(this FrameworkElement view)
        {
            return (T)GetBindModel(view);
        }

        private static Type GetModelType(Type viewType)
        {
            lock (_modelTypes)
            {
                Type modelType;
                if (!_modelTypes.TryGetValue(viewType, out modelType))
                {
                    // "X.FooView" maps to "X.FooViewModel" in this assembly. A missing type is
                    // cached as null, so each view type is looked up once. The lock guards the
                    // shared cache.
                    if (viewType.Assembly == typeof(VTBind).Assembly && viewType.Name.EndsWith("View"))
                        modelType = viewType.Assembly.GetType(viewType.FullName + "Model");
                    _modelTypes[viewType] = modelType;
                }
                return modelType;
            }
        }

        private static void AutoBind_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = d as FrameworkElement;
            if (view != null && (bool)e.NewValue)
                GetBindModel(view);
        }

        private static void View_Loaded(object sender, RoutedEventArgs e)
        {
            var view = sender as FrameworkElement;
            // Only the element's own event counts, and only views from this assembly get a model
            // on load.
            if (view == null || e.OriginalSource != view || view.GetType().Assembly != typeof(VTBind).Assembly)
                return;
            (GetBindModel(view) as ViewModelBase)?.Load();
        }

        private static void View_Unloaded(object sender, RoutedEventArgs e)
        {
            var view = sender as FrameworkElement;
            if (view == null || e.OriginalSource != view)
                return;
            (view.GetValue(ModelProperty) as ViewModelBase)?.Unload();
        }
    }
}
