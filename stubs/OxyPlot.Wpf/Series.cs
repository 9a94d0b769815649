// Stands in for OxyPlot.Wpf's XAML series wrappers (Series, XYAxisSeries, LineSeries): a WPF element that
// owns an OxyPlot.Core series (InternalSeries), copies its own properties (its data, ItemsSource, among them)
// onto it, and re-copies them and redraws the plot holding the series when one of them changes.
using System.Collections;
using System.Windows;

namespace OxyPlot.Wpf
{
    public abstract class Series : FrameworkElement
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(Series), new PropertyMetadata(null, AppearanceChanged));

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public OxyPlot.Series.Series InternalSeries { get; protected set; }

        public abstract OxyPlot.Series.Series CreateModel();

        protected static void AppearanceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var series = (Series)d;
            if (series.InternalSeries != null)
            {
                series.SynchronizeProperties(series.InternalSeries);
                (series.Parent as Plot)?.Redraw();
            }
        }

        protected virtual void SynchronizeProperties(OxyPlot.Series.Series series)
        {
            series.IsVisible = Visibility == Visibility.Visible;
            var itemsSeries = series as OxyPlot.Series.ItemsSeries;
            if (itemsSeries != null)
            {
                itemsSeries.ItemsSource = ItemsSource;
            }
        }
    }

    public abstract class XYAxisSeries : Series
    {
    }

    public abstract class LineSeries : XYAxisSeries
    {
    }
}
