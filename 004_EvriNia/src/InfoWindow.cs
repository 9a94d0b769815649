/*
 * Builds a window in code: a header row holding an icon and a notification control, and below it
 * the content with an indeterminate progress bar laid over its top edge. Setting MainContent
 * passes the window to the view's model through reflection, so the model can show progress or
 * close the window with a result. ShowDialogWithResult and CloseWithResult share the _result
 * field: it is cleared before the modal loop starts and read after the loop returns.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using EvriNia.Controls;
using EvriNia.Main;

namespace EvriNia
{
    /// <summary>
    /// A window showing one view (<see cref="MainContent"/>) under its own notification bar, with a progress bar over it.
    /// A view model with an InfoWindow property gets the window there.
    /// </summary>
    public class InfoWindow : VTWindow, IInfoWindow, IHasNotificationControl
    {
        private readonly Path _icon = new Path { Width = 16, Height = 16, Stretch = Stretch.Uniform, Margin = new Thickness(4) };
        private readonly ContentControl _content = new ContentControl();
        private readonly ProgressBar _progress = new ProgressBar { IsIndeterminate = true, Height = 6, VerticalAlignment = VerticalAlignment.Top, Visibility = Visibility.Collapsed };
        /// <summary>
        /// Set by CloseWithResult and read by ShowDialogWithResult; closing the window any other
        /// way leaves it null.
        /// </summary>
        private object _result;

        public InfoWindow()
        {
            _icon.SetResourceReference(Shape.FillProperty, "VTFontBaseBrush");
            var header = new DockPanel();
            DockPanel.SetDock(_icon, Dock.Left);
            header.Children.Add(_icon);
            header.Children.Add(new NotificationControl());

            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition());
            grid.Children.Add(header);
            Grid.SetRow(_content, 1);
            grid.Children.Add(_content);
            // Content and progress bar share row 1, and the bar is added last so it draws on top,
            // pinned to the top edge at 6 px high.
            Grid.SetRow(_progress, 1);
            grid.Children.Add(_progress);
            Content = grid;

            // The main window becomes the owner only while it is visible; with no visible main
            // window the window has no owner and is centred on the screen.
            Window owner = Application.Current?.MainWindow;
            if (owner != null && owner.IsVisible)
                Owner = owner;
            WindowStartupLocation = Owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
        }

        public object MainContent
        {
            get { return _content.Content; }
            set
            {
                _content.Content = value;
                var view = value as FrameworkElement;
                // The model is the view's bound model, else its DataContext; content that is not a
                // FrameworkElement gives no model.
                object model = view == null ? null : view.GetBindModel() ?? view.DataContext;
                PropertyInfo property = model?.GetType().GetProperty(nameof(InfoWindow), BindingFlags.Public | BindingFlags.Instance);
                // The window is set only on a public, writable instance property named InfoWindow
                // whose type accepts this window, such as an IInfoWindow property; any other model
                // is left alone.
                if (property != null && property.GetSetMethod() != null && property.PropertyType.IsAssignableFrom(GetType()))
                    property.SetValue(model, this);
            }
        }

        public bool ProgressVisible
        {
            get { return _progress.Visibility == Visibility.Visible; }
            set { _progress.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public object ShowDialogWithResult()
        {
            // Cleared first so that a result from an earlier showing is not returned again.
            _result = null;
            ShowDialog();
            return _result;
        }

        public void CloseWithResult(object result)
        {
            _result = result;
            Close();
        }

        /// <summary>
        /// Shows the icon of the given name from the application's resources (a geometry).
        /// </summary>
        public void SetIconPath(string iconName)
        {
            // A missing resource, or one that is not a Geometry, clears the icon.
            _icon.Data = TryFindResource(iconName) as Geometry;
        }

        public void SetWindowBackground()
        {
            SetResourceReference(BackgroundProperty, "WindowBackgroundBrush");
        }

        public object GetNotificationControlHolder()
        {
            return this;
        }
    }
}
