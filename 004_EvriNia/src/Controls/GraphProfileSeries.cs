/*
 * Adapts a custom profile series for XAML in the same way as the area wrapper: four bindable
 * properties live on this WPF object and are pushed onto one EvriNia.Controls.Graph.ProfileSeries
 * created in the constructor. Every property is registered with the inherited AppearanceChanged
 * callback, so a change goes through the same path as the base series' own appearance properties.
 * CreateModel copies the values and hands back that single instance.
 */
using OxyPlot.Series;
using OxyPlot.Wpf;
using System.Windows;
using System.Windows.Media;

namespace EvriNia.Controls
{
    public class GraphProfileSeries : OxyPlot.Wpf.XYAxisSeries
    {
        public static readonly DependencyProperty FillProperty =
              DependencyProperty.Register("Fill", typeof(Color?), typeof(GraphProfileSeries), new PropertyMetadata(null, AppearanceChanged));

        public Color? Fill
        {
            get { return (Color?)GetValue(FillProperty); }
            set { SetValue(FillProperty, value); }
        }

        public static readonly DependencyProperty FillHistoryProperty =
              DependencyProperty.Register("FillHistory", typeof(Color?), typeof(GraphProfileSeries), new PropertyMetadata(null, AppearanceChanged));

        public Color? FillHistory
        {
            get { return (Color?)GetValue(FillHistoryProperty); }
            set { SetValue(FillHistoryProperty, value); }
        }

        /// <summary>
        /// Null by default, like Fill and FillHistory; a null value is passed on unchanged to the
        /// internal series.
        /// </summary>
        public static readonly DependencyProperty ElapsedTimeProperty =
               DependencyProperty.Register("ElapsedTime", typeof(System.TimeSpan?), typeof(GraphProfileSeries), new PropertyMetadata(null, AppearanceChanged));

        public System.TimeSpan? ElapsedTime
        {
            get { return (System.TimeSpan?)GetValue(ElapsedTimeProperty); }
            set { SetValue(ElapsedTimeProperty, value); }
        }

        /// <summary>
        /// Unlike the three nullable properties, this one has a non-null default of 100.0, which
        /// reaches the internal series even if XAML never sets it.
        /// </summary>
        public static readonly DependencyProperty ThresholdSizeProperty =
              DependencyProperty.Register("ThresholdSize", typeof(double), typeof(GraphProfileSeries), new PropertyMetadata(100.0, AppearanceChanged));

        public double ThresholdSize
        {
            get { return (double)GetValue(ThresholdSizeProperty); }
            set { SetValue(ThresholdSizeProperty, value); }
        }

        public GraphProfileSeries() : base()
        {
            this.InternalSeries = new EvriNia.Controls.Graph.ProfileSeries();
        }

        /// <summary>
        /// Runs on every CreateModel call, so the internal series reflects the dependency property
        /// values current at that moment.
        /// </summary>
        protected override void SynchronizeProperties(OxyPlot.Series.Series series)
        {
            base.SynchronizeProperties(series);
            var graphProfileSeries = series as EvriNia.Controls.Graph.ProfileSeries;
            graphProfileSeries.Fill = Fill;
            graphProfileSeries.FillHistory = FillHistory;
            graphProfileSeries.ElapsedTime = ElapsedTime;
            graphProfileSeries.ThresholdSize = ThresholdSize;
        }

        public override OxyPlot.Series.Series CreateModel()
        {
            this.SynchronizeProperties(InternalSeries);
            return InternalSeries;
        }
    }
}
