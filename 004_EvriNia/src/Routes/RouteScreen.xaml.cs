/*
 * Displays a route's screen image, with bindable switches for icons and the name, both on by
 * default. When the image fails to load, the control swaps in a placeholder image from its own
 * resources.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EvriNia.Routes
{
    public partial class RouteScreen : UserControl
    {
        /// <summary>
        /// Key of the placeholder image; it must exist in this control's Resources or the cast on
        /// failure gets nothing to show.
        /// </summary>
        private const string _NoScreenResourceKey = "NoScreen";

        public static readonly DependencyProperty ShowIconsProperty =
            DependencyProperty.Register("ShowIcons", typeof(bool), typeof(RouteScreen),
                new PropertyMetadata(true));

        public static readonly DependencyProperty ShowNameProperty =
            DependencyProperty.Register("ShowName", typeof(bool), typeof(RouteScreen),
                new PropertyMetadata(true));

        public RouteScreen()
            : base()
        {
            InitializeComponent();
        }

        public bool ShowIcons
        {
            get { return (bool)GetValue(ShowIconsProperty); }
            set { SetValue(ShowIconsProperty, value); }
        }

        public bool ShowName
        {
            get { return (bool)GetValue(ShowNameProperty); }
            set { SetValue(ShowNameProperty, value); }
        }

        /// <summary>
        /// Replaces only the failing image's source, using the placeholder resource.
        /// </summary>
        private void Screen_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            (sender as Image).Source = (ImageSource)Resources[_NoScreenResourceKey];
        }
    }
}
