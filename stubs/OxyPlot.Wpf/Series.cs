// Stands in for OxyPlot.Wpf's XAML series wrappers (Series, XYAxisSeries, LineSeries): a WPF element that
// owns an OxyPlot.Core series (InternalSeries), copies its own properties onto it, and re-copies them and
// redraws the plot holding the series when one of them changes.
using System.Windows;

namespace OxyPlot.Wpf
{
    public abstract class Series : FrameworkElement
    {
        public OxyPlot.Series.Series InternalSeries { get; protected set; }

        public abstract OxyPlot.Series.Series CreateModel();

        protected static void AppearanceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var series = ((Series)d).InternalSeries;
            if (series != null)
            {
                ((Series)d).SynchronizeProperties(series);
                series.PlotModel?.InvalidatePlot(false);
            }
        }

        protected virtual void SynchronizeProperties(OxyPlot.Series.Series series)
        {
            series.IsVisible = Visibility == Visibility.Visible;
        }
    }

    public abstract class XYAxisSeries : Series
    {
    }

    public abstract class LineSeries : XYAxisSeries
    {
    }
}
