/*
 * Base for segmented progress bars: on Loaded it sizes the cells from the control's rendered size
 * and builds left, right and full rounded corners from the cell height. It calls the derived
 * BuildPanel whenever Segments changes. Derived classes must override BuildPanel, since the base
 * version throws and OnSegmentsChanged calls it. A Segments change before Loaded builds with the
 * default 20 by 5 cell and zero corner radii.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
namespace EvriNia.Controls
{
    public class ProgressBase : UserControl
    {
        protected const int MARGIN = 2;
        protected double CELL_WIDTH = 20;
        protected double CELL_HEIGHT = 5;
        protected readonly SolidColorBrush activeBrush = (SolidColorBrush)Application.Current.Resources["VTOrangeBrush"];
        protected readonly SolidColorBrush inactiveBrush = (SolidColorBrush)Application.Current.Resources["VTGrayBrush"];
        protected readonly Thickness margin = new Thickness(MARGIN, 0, 0, 0);

        protected CornerRadius leftRadius;
        protected CornerRadius rightRadius;
        protected CornerRadius bothRadius;

        public static readonly DependencyProperty SegmentsProperty =
        DependencyProperty.Register("Segments",
                                    typeof(int),
                                    typeof(ProgressBase),
                                        new PropertyMetadata(1, OnSegmentsChanged));

        private static void OnSegmentsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var b = d as ProgressBase;
            b.BuildPanel();
        }

        public int Segments
        {
            get { return (int)GetValue(SegmentsProperty); }
            set { SetValue(SegmentsProperty, value); }
        }

        public ProgressBase()
        {
            Loaded += ProgressBase_Loaded;
        }

        void ProgressBase_Loaded(object sender, RoutedEventArgs e)
        {
            // Forces at least one segment. When this changes the value, for example from 0 to 1,
            // OnSegmentsChanged rebuilds the panel.
            Segments = Math.Max(1, Segments);
            if (ActualHeight != 0 && !Double.IsNaN(ActualHeight))
            {
                CELL_HEIGHT = this.ActualHeight;
            }

            if (ActualWidth != 0 && !Double.IsNaN(ActualWidth))
            {
                // The subtracted term uses integer division and equals MARGIN for more than one
                // segment and 0 for one. With a width of 100 and 5 segments, each cell is 100/5 -
                // 2 = 18.
                CELL_WIDTH = (this.ActualWidth / Segments) - ((Segments - 1) * MARGIN / ((Segments > 1) ? Segments - 1 : Segments));
            }
            leftRadius = new CornerRadius(CELL_HEIGHT / 2, 0, 0, CELL_HEIGHT / 2);
            rightRadius = new CornerRadius(0, CELL_HEIGHT / 2, CELL_HEIGHT / 2, 0);
            bothRadius = new CornerRadius(CELL_HEIGHT / 2);
        }

        protected virtual void BuildPanel()
        {
            throw new NotImplementedException("this method has to be implemented in derived class");
        }

    }
}
