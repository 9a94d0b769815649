// Stands in for OxyPlot.Wpf's XAML axes (Axis, LinearAxis): a WPF element that owns an OxyPlot.Core axis
// (InternalAxis) and copies its key, position and range onto it.
using System.Windows;
using OxyPlot.Axes;

namespace OxyPlot.Wpf
{
    public abstract class Axis : FrameworkElement
    {
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(double), typeof(Axis), new PropertyMetadata(double.NaN, RangeChanged));

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(double), typeof(Axis), new PropertyMetadata(double.NaN, RangeChanged));

        public OxyPlot.Axes.Axis InternalAxis { get; protected set; }

        /// <summary>
        /// Key and Position are plain properties here, not dependency properties as in OxyPlot.Wpf,
        /// so they cannot be bound and changing them triggers no redraw.
        /// </summary>
        public string Key { get; set; }

        public AxisPosition Position { get; set; } = AxisPosition.Left;

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        internal OxyPlot.Axes.Axis CreateModel()
        {
            InternalAxis.Key = Key;
            InternalAxis.Position = Position;
            InternalAxis.Minimum = Minimum;
            InternalAxis.Maximum = Maximum;
            return InternalAxis;
        }

        private static void RangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((((Axis)d).Parent) as Plot)?.Redraw();
        }
    }

    public class LinearAxis : Axis
    {
        public LinearAxis()
        {
            InternalAxis = new OxyPlot.Axes.LinearAxis();
        }
    }
}
