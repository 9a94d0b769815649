/*
 * Draws a horizontal progress bar from two Borders. The background spans the full width in
 * InactiveBrush, and the foreground is Progress times ActualWidth wide in ActiveBrush; Progress
 * 0.25 on a 200-pixel control gives a 50-pixel foreground. Widths are recomputed on load, on every
 * size change and on each Progress change after load. Radius and both brushes are copied to the
 * Borders only in the Loaded handler, so changing them later does not restyle the bar.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EvriNia.Challenges
{
    /// <summary>
    /// Interaction logic for SegmentProgress.xaml
    /// </summary>
    public partial class SegmentProgress : UserControl
    {
        public static readonly DependencyProperty RadiusProperty = DependencyProperty.Register("Radius", typeof(CornerRadius), typeof(SegmentProgress), new PropertyMetadata(default(CornerRadius)));
        public CornerRadius Radius
        {
            get { return (CornerRadius)GetValue(RadiusProperty); }
            set { SetValue(RadiusProperty, value); }
        }

        public static readonly DependencyProperty ActiveBrushProperty = DependencyProperty.Register("ActiveBrush", typeof(SolidColorBrush), typeof(SegmentProgress), new PropertyMetadata(new SolidColorBrush(Colors.Black)));
        public SolidColorBrush ActiveBrush
        {
            get { return (SolidColorBrush)GetValue(ActiveBrushProperty); }
            set { SetValue(ActiveBrushProperty, value); }
        }

        public static readonly DependencyProperty InactiveBrushProperty = DependencyProperty.Register("InactiveBrush", typeof(SolidColorBrush), typeof(SegmentProgress), new PropertyMetadata(new SolidColorBrush(Colors.Azure)));
        public SolidColorBrush InactiveBrush
        {
            get { return (SolidColorBrush)GetValue(InactiveBrushProperty); }
            set { SetValue(InactiveBrushProperty, value); }
        }

        /// <summary>
        /// Progress is a fraction of the full width, and nothing here limits it: 1.5 makes the
        /// foreground half again as wide as the control.
        /// </summary>
        public static readonly DependencyProperty ProgressProperty = DependencyProperty.Register("Progress", typeof(double), typeof(SegmentProgress), new PropertyMetadata(0.0, OnProgressChanged));
        public double Progress
        {
            get { return (double)GetValue(ProgressProperty); }
            set { SetValue(ProgressProperty, value); }
        }

        public SegmentProgress()
        {
            InitializeComponent();
            this.Loaded += SegmentProgress_Loaded;
            this.SizeChanged += SegmentProgress_SizeChanged;
        }

        private void SegmentProgress_Loaded(object sender, RoutedEventArgs e)
        {
            backgroundBorder.CornerRadius = Radius;
            foregroundBorder.CornerRadius = Radius;

            backgroundBorder.Background = InactiveBrush;
            foregroundBorder.Background = ActiveBrush;

            backgroundBorder.Width = this.ActualWidth;
            foregroundBorder.Width = Progress * this.ActualWidth;
        }

        private static void OnProgressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (SegmentProgress)d;
            // Before load, the Loaded handler does the sizing, so earlier changes, such as from
            // initial bindings, need no update here.
            if (control.IsLoaded)
                control.UpdateWidths();
        }

        /// <summary>
        /// Every resize rescales the foreground by the stored Progress, so the bar keeps its
        /// proportion.
        /// </summary>
        private void SegmentProgress_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateWidths();
        }

        private void UpdateWidths()
        {
            backgroundBorder.Width = this.ActualWidth;
            foregroundBorder.Width = Progress * this.ActualWidth;
        }
    }
}
