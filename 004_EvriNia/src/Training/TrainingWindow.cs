/*
 * Builds a ride window whose template docks the Menu above the content and, when a screen is
 * given, moves the window to that screen before maximizing it. CreateWindow sets the fields that
 * ShowWindow later reads. SetFullScreen changes the border and resize mode, then maximizes again
 * so the new style takes effect.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Interop;
using EvriNia.Controls;

namespace EvriNia.Training
{
    /// <summary>
    /// The window of a ride: its training view under the training menu, maximized on the chosen screen,
    /// full screen on request.
    /// </summary>
    public class TrainingWindow : VTWindow
    {
        private System.Windows.Forms.Screen _screen;

        public bool IsFullScreen { get; private set; }

        public FrameworkElement Menu { get; private set; }

        public static TrainingWindow CreateWindow(string title, FrameworkElement view, FrameworkElement menu, System.Windows.Forms.Screen screen = null)
        {
            var window = new TrainingWindow
            {
                Title = title,
                Content = view,
                Menu = menu,
                Template = MenuTemplate,
                _screen = screen
            };
            return window;
        }

        // the menu above the window's content (the training view)
        private static readonly ControlTemplate MenuTemplate = CreateMenuTemplate();

        private static ControlTemplate CreateMenuTemplate()
        {
            var menuHost = new FrameworkElementFactory(typeof(ContentControl));
            menuHost.SetValue(DockPanel.DockProperty, Dock.Top);
            // Binds to the window's own Menu through TemplatedParent; the ContentPresenter added
            // next is the DockPanel's last child, so it fills the remaining space.
            menuHost.SetBinding(ContentControl.ContentProperty, new Binding(nameof(Menu)) { RelativeSource = RelativeSource.TemplatedParent });
            var panel = new FrameworkElementFactory(typeof(DockPanel));
            panel.AppendChild(menuHost);
            panel.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            // Wraps everything in an AdornerDecorator so adorners of the menu and content have a
            // layer to draw in.
            var decorator = new FrameworkElementFactory(typeof(AdornerDecorator));
            decorator.AppendChild(panel);
            return new ControlTemplate(typeof(TrainingWindow)) { VisualTree = decorator };
        }

        public void ShowWindow()
        {
            if (_screen != null)
            {
                WindowStartupLocation = WindowStartupLocation.Manual;
                // A handle must exist before PresentationSource can supply the device-to-DIP
                // transform. The working area is in device pixels, so at 150% scaling a left of
                // 1920 becomes 1280.
                new WindowInteropHelper(this).EnsureHandle();
                var fromDevice = PresentationSource.FromVisual(this).CompositionTarget.TransformFromDevice;
                var topLeft = fromDevice.Transform(new Point(_screen.WorkingArea.Left, _screen.WorkingArea.Top));
                Left = topLeft.X;
                Top = topLeft.Y;
            }
            Show();
            // Maximizing after Show makes the window fill the screen it was moved to.
            WindowState = WindowState.Maximized;
        }

        public void SetFullScreen(bool fullScreen)
        {
            SetFullScreenReady(fullScreen);
            // Going to Normal and back to Maximized makes the window fit again under its new
            // border style.
            WindowState = WindowState.Normal;
            WindowState = WindowState.Maximized;
        }

        /// <summary>
        /// Full screen: no border, covering the task bar once maximized.
        /// </summary>
        public void SetFullScreenReady(bool fullScreen)
        {
            IsFullScreen = fullScreen;
            WindowStyle = fullScreen ? WindowStyle.None : WindowStyle.SingleBorderWindow;
            ResizeMode = fullScreen ? ResizeMode.NoResize : ResizeMode.CanResize;
        }
    }
}
