/*
 * Adapts a custom area series for WPF XAML: the wrapper holds a bindable FillOpacity, default 1.0,
 * and copies it, after the inherited line-series settings, onto an
 * EvriNia.Controls.Graph.AreaSeries created once in the constructor. CreateModel syncs and returns
 * that same instance each time rather than a new one.
 */
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Wpf;
using System.Windows;

namespace EvriNia.Controls
{
    public class GraphAreaSeries : OxyPlot.Wpf.LineSeries
    {
        public static readonly DependencyProperty FillOpacityProperty =
              DependencyProperty.Register("FillOpacity", typeof(double), typeof(GraphAreaSeries), new PropertyMetadata(1.0, AppearanceChanged));

        public double FillOpacity
        {
            get { return (double)GetValue(FillOpacityProperty); }
            set { SetValue(FillOpacityProperty, value); }
        }

        public GraphAreaSeries() : base()
        {
            this.InternalSeries = new EvriNia.Controls.Graph.AreaSeries();
        }

        protected override void SynchronizeProperties(OxyPlot.Series.Series series)
        {
            base.SynchronizeProperties(series);
            var graphAreaSeries = series as EvriNia.Controls.Graph.AreaSeries;
            graphAreaSeries.FillOpacity = FillOpacity;
        }

        public override OxyPlot.Series.Series CreateModel()
        {
            this.SynchronizeProperties(InternalSeries);
            return InternalSeries;
        }
    }
}
