/*
 * Draws a filled altitude profile of a route as a polygon on a clipped canvas, then adds split
 * markers on top. The fill is either a gradient coloured by slope or a single red colour. The view
 * model comes from DataContext, and each time it changes the control moves its PropertyChanged
 * subscription, caches the distance and altitude bounds, and rebuilds. A rebuild clears the chart
 * canvas and draws it again, but only once the control is loaded. All drawing maps route values to
 * pixels through NormalizeX and NormalizeY, using SizeSnap and _chartPadding, which derived views
 * change to alter the scale. A second canvas above the chart holds elements that the clear step
 * leaves alone.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Sydenor.Translations;
using EvriNia.Helper;

namespace EvriNia.Routes.Training
{
    public class AltitudeChartBaseView : UserControl
    {
        private AltitudeChartBaseViewModel _viewModel;
        private Grid _grid;
        /// <summary>
        /// Holds the drawn profile; ClearChart empties it on every rebuild.
        /// </summary>
        protected Canvas _chart;
        /// <summary>
        /// Stacked above _chart in the same grid cell; ClearChart never touches it, so elements
        /// added here survive rebuilds.
        /// </summary>
        protected Canvas _staticCanvas;
        /// <summary>
        /// One third of 100; GetSlopeColor spreads the hue over a span of this size.
        /// </summary>
        private const double OneThird = 100.0 / 3.0;
        private static readonly Color COLOR_DEFAULT = Colors.Red;

        protected static void CanvasPosition(UIElement elem, double left, double top)
        {
            Canvas.SetLeft(elem, left);
            Canvas.SetTop(elem, top);
        }

        /// <summary>
        /// A single instance that every GetSlopeColor call mutates; the colour is read out with
        /// ToColor before the next call changes it.
        /// </summary>
        private readonly HSLColor _hslColor = new HSLColor(0, 100, 50);
        protected readonly Brush _chartTextBrush = UIHelper.GetResource<Brush>("VTFontBaseBrush");
        protected readonly Brush _lineTextBrush;

        /// <summary>
        /// Selects the slope gradient fill (default true) over the solid red fill. It is registered
        /// without a change callback, so a new value shows only at the next rebuild.
        /// </summary>
        public static readonly DependencyProperty GradientSlopeProperty = DependencyProperty.Register(nameof(GradientSlope), typeof(bool), typeof(AltitudeChartBaseView), new PropertyMetadata(true));
        public bool GradientSlope
        {
            get { return (bool)GetValue(GradientSlopeProperty); }
            set { SetValue(GradientSlopeProperty, value); }
        }

        /// <summary>
        /// Opacity of the profile polygon, default 1.0; like GradientSlope it is read only while
        /// building.
        /// </summary>
        public static readonly DependencyProperty ChartOpacityProperty = DependencyProperty.Register(nameof(ChartOpacity), typeof(double), typeof(AltitudeChartBaseView), new PropertyMetadata(1.0));
        public double ChartOpacity
        {
            get { return (double)GetValue(ChartOpacityProperty); }
            set { SetValue(ChartOpacityProperty, value); }
        }

        /// <summary>
        /// Margins inside SizeSnap that the profile is fitted into; derived views set them, and
        /// NormalizeX and NormalizeY read them on every call.
        /// </summary>
        protected Thickness _chartPadding;
        /// <summary>
        /// Size that all coordinate maths uses: the control's actual size by default, though
        /// derived views can replace it with a larger drawing size.
        /// </summary>
        private Size _sizeSnap;
        /// <summary>
        /// Refreshed only when the view model instance changes, not when one of its properties
        /// changes.
        /// </summary>
        private MinMax<double> _distanceBounds;
        private MinMax<double> _altitudeBounds;

        public AltitudeChartBaseView()
        {
            // Lines and chart text share the same resource brush.
            _lineTextBrush = _chartTextBrush;
            // ClipToBounds keeps shapes on an oversized or translated chart canvas from drawing
            // outside the control.
            _grid = new Grid() { ClipToBounds = true };
            AddChild(_grid);

            _chart = new Canvas();
            _grid.Children.Add(_chart);

            _staticCanvas = new Canvas();
            _grid.Children.Add(_staticCanvas);

            Loaded += Control_Loaded;
            Unloaded += Control_Unloaded;
            DataContextChanged += Control_DataContextChanged;
            SizeChanged += Control_SizeChanged;
        }

        protected Size SizeSnap
        {
            get { return _sizeSnap; }
        }

        protected MinMax<double> DistanceBounds
        {
            get { return _distanceBounds; }
        }

        protected MinMax<double> AltitudeBounds
        {
            get { return _altitudeBounds; }
        }

        protected AltitudeChartBaseViewModel ViewModel
        {
            get { return _viewModel; }
            private set
            {
                // Assigning the same instance does nothing, so handlers are not attached twice and
                // no extra rebuild runs.
                var oldViewModel = _viewModel;
                if (oldViewModel == value)
                    return;

                _viewModel = value;
                OnViewModelChanged(oldViewModel, _viewModel);
            }
        }

        private void Control_Loaded(object sender, RoutedEventArgs e)
        {
            // If DataContext is unchanged, the setter returns early without rebuilding, so the
            // explicit RebuildChart below is what draws the chart on load.
            ViewModel = DataContext as AltitudeChartBaseViewModel;
            if (ViewModel == null)
            {
                ClearChart();
                return;
            }

            RebuildChart();
        }

        private void Control_Unloaded(object sender, RoutedEventArgs e)
        {
            // Clears the canvas first; setting ViewModel to null then unhooks PropertyChanged
            // through OnViewModelChanged.
            ClearChart();
            ViewModel = null;
        }

        private void Control_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ViewModel = DataContext as AltitudeChartBaseViewModel;
        }

        /// <summary>
        /// Overrides must call this base version, because it moves the PropertyChanged
        /// subscription, refreshes the cached bounds and triggers the rebuild. With a null view
        /// model the previous bounds stay cached.
        /// </summary>
        protected virtual void OnViewModelChanged(AltitudeChartBaseViewModel oldViewModel, AltitudeChartBaseViewModel viewModel)
        {
            if (oldViewModel != null)
                oldViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            if (viewModel != null)
            {
                viewModel.PropertyChanged += ViewModel_PropertyChanged;
                _distanceBounds = viewModel.GetDistanceBounds();
                _altitudeBounds = viewModel.GetAltitudeBounds();
            }

            RebuildChart();
        }

        private void Control_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // SizeSnap has to be updated before the rebuild, because every coordinate conversion
            // reads it.
            SetSizeSnap();
            RebuildChart();
        }

        /// <summary>
        /// Runs on every SizeChanged; derived views override it to compute a different drawing
        /// size.
        /// </summary>
        protected virtual void SetSizeSnap()
        {
            _sizeSnap.Width = ActualWidth;
            _sizeSnap.Height = ActualHeight;
        }

        protected void SetSizeSnapWidth(double w)
        {
            _sizeSnap.Width = w;
        }

        protected void SetSizeSnapHeight(double h)
        {
            _sizeSnap.Height = h;
        }

        protected virtual void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RebuildChart();
        }

        protected virtual void RebuildChart()
        {
            // Events can arrive before Loaded or after Unloaded; nothing is drawn then, and
            // Control_Loaded performs the first build.
            if (!IsLoaded)
                return;

            ClearChart();
            BuildChart();
        }

        protected virtual void ClearChart()
        {
            _chart.Children.Clear();
        }

        /// <summary>
        /// True when the last build added anything. Derived BuildChart overrides call it after
        /// base.BuildChart to tell whether a missing view model or an empty sample list stopped the
        /// build.
        /// </summary>
        public bool IsChartBuilt()
        {
            return _chart.Children.Count > 0;
        }

        protected virtual void BuildChart()
        {
            if (ViewModel == null)
                return;

            var n = ViewModel.Count;
            if (n <= 0)
                return;

            // Chart shape
            var shapePoints = new PointCollection(n + 4);
            // Capacity n + 4 covers the n samples plus up to four edge points: bottom-left, left
            // edge, right edge and bottom-right.
            var slopeStops = GradientSlope ? new GradientStopCollection(n + 4) : null;

            shapePoints.Add(new Point(0, SizeSnap.Height)); // bottom left
            // When left padding pushes the first sample right of x = 0, a point at x = 0 with the
            // first altitude carries the profile flat to the left border, with a zero-slope colour
            // at offset 0.
            if (0 < NormalizeX(ViewModel.GetDistance(0)))
            {
                shapePoints.Add(new Point(0, NormalizeY(ViewModel.GetAltitude(0))));
                if (slopeStops != null)
                    slopeStops.Add(new GradientStop(GetSlopeColor(0), 0));
            }

            for (var i = 0; i < n; ++i)
            {
                var distance = ViewModel.GetDistance(i);
                shapePoints.Add(NormalizePoint(distance, ViewModel.GetAltitude(i)));
                if (slopeStops != null)
                {
                    // Each stop sits at the sample's slope distance, turned into a 0–1 offset
                    // across SizeSnap.Width. The polygon spans 0 to SizeSnap.Width, so relative
                    // offsets line up with pixels. For example, width 400 and a stop at x = 100
                    // give offset 0.25.
                    var slopeStopDistance = ViewModel.GetSlopeDistance(i);
                    var color = GetSlopeColor(ViewModel.GetSlope(slopeStopDistance));
                    var x = NormalizeX(slopeStopDistance);
                    slopeStops.Add(new GradientStop(color, x / SizeSnap.Width));
                }
            }

            // Right padding leaves empty space after the last sample, so the profile is carried
            // flat at the last altitude to the right border, ending with a zero-slope colour at
            // offset 1.
            if (_chartPadding.Right > 0)
            {
                shapePoints.Add(new Point(SizeSnap.Width, NormalizeY(ViewModel.GetAltitude(n - 1))));
                if (slopeStops != null)
                    slopeStops.Add(new GradientStop(GetSlopeColor(0), 1));
            }
            shapePoints.Add(new Point(SizeSnap.Width, SizeSnap.Height)); // bottom right

            // Frozen collections and brushes become read-only and no longer raise change
            // notifications.
            shapePoints.Freeze();
            if (slopeStops != null)
            {
                slopeStops.Freeze();
                var slopesFillBrush = new LinearGradientBrush(slopeStops, new Point(0, 1), new Point(1, 1));
                slopesFillBrush.Freeze();
                var slopesShape = new System.Windows.Shapes.Polygon
                {
                    Points = shapePoints,
                    Fill = slopesFillBrush,
                    Opacity = ChartOpacity,
                };
                _chart.Children.Add(slopesShape);
            }
            else
            {
                var slopesFillBrush = new SolidColorBrush(COLOR_DEFAULT);
                slopesFillBrush.Freeze();
                var slopesShape = new System.Windows.Shapes.Polygon
                {
                    Points = shapePoints,
                    Fill = slopesFillBrush,
                    Opacity = ChartOpacity,
                };
                _chart.Children.Add(slopesShape);
            }

            BuildSplitsIntoChart();
        }

        private void BuildSplitsIntoChart()
        {
            // Each split distance gets a marker on the profile line, with its top-left corner
            // placed 4 px left of and above the mapped point.
            foreach (var distance in ViewModel.Splits)
            {
                var altitude = ViewModel.GetAltitudeInDistance(distance);
                var point = new SplitPointView();
                CanvasPosition(point, NormalizeX(distance) - 4, NormalizeY(altitude) - 4);
                _chart.Children.Add(point);
            }
        }

        protected Point NormalizePoint(double x, double y)
        {
            return new Point(NormalizeX(x), NormalizeY(y));
        }

        /// <summary>
        /// Maps a distance linearly onto the padded width. For example, with SizeSnap.Width 200,
        /// left and right padding 10 and bounds 0–1000, distance 500 gives 10 + 500 × 180 / 1000 =
        /// 100.
        /// </summary>
        protected double NormalizeX(double x)
        {
            var width = SizeSnap.Width - _chartPadding.Left - _chartPadding.Right;
            return _chartPadding.Left + (x - _distanceBounds.Min) * width / (_distanceBounds.Max - _distanceBounds.Min);
        }

        /// <summary>
        /// Inverse of NormalizeX: with the numbers above, pixel 100 gives (100 − 10) × 1000 / 180 +
        /// 0 = 500.
        /// </summary>
        protected double DenormalizeX(double x)
        {
            var width = SizeSnap.Width - _chartPadding.Left - _chartPadding.Right;
            return (x - _chartPadding.Left) * (_distanceBounds.Max - _distanceBounds.Min) / width + _distanceBounds.Min;
        }

        /// <summary>
        /// Inverts the axis because canvas y grows downward: the lowest altitude lands at Top +
        /// height and the highest at Top. For example, with height 100, Top 20, Bottom 0 and bounds
        /// 100–200, altitude 150 gives 20 + 80 − 50 × 80 / 100 = 60.
        /// </summary>
        protected double NormalizeY(double y)
        {
            double height = SizeSnap.Height - _chartPadding.Top - _chartPadding.Bottom;
            return _chartPadding.Top + height - (y - _altitudeBounds.Min) * height / (_altitudeBounds.Max - _altitudeBounds.Min);
        }

        /// <summary>
        /// Clamps the slope to −20…20 first. Hue falls linearly as slope rises: −20 gives 33.3, 0
        /// gives 16.7 and +20 gives 0. Luminosity drops from 50 at slope 0 to 48 at ±20.
        /// </summary>
        private Color GetSlopeColor(double slope)
        {
            if (slope < -20)
                slope = -20;
            else if (slope > 20)
                slope = 20;

            _hslColor.Hue = -slope / 40 * OneThird + 100 / 6.0;
            _hslColor.Luminosity = 50 - Math.Abs(slope) / 10;
            return _hslColor.ToColor();
        }

        protected TextBlock CreateChartTextBlock(string text)
        {
            return new TextBlock()
            {
                Foreground = _chartTextBrush,
                Text = text,
            };
        }

        /// <summary>
        /// Dash pattern of 3 units on and 2 off, shared by every distance line.
        /// </summary>
        private readonly DoubleCollection _lineStrokeArray = new DoubleCollection(new double[] { 3, 2 });
        /// <summary>
        /// Builds a vertical dashed line from the profile point at the given distance straight down
        /// to the bottom of SizeSnap; the caller adds it to a canvas.
        /// </summary>
        protected Line CreateDistanceLine(double distance, double thickness)
        {
            var altitude = ViewModel.GetAltitudeInDistance(distance);
            var point = NormalizePoint(distance, altitude);

            return new Line()
            {
                Stroke = _lineTextBrush,
                StrokeThickness = thickness,
                StrokeDashArray = _lineStrokeArray,
                X1 = point.X,
                Y1 = point.Y,
                X2 = point.X,
                Y2 = SizeSnap.Height,
            };
        }
    }
}
