// Stands in for OxyPlot.Wpf's XAML Plot: a WPF element holding axes and series (its logical children, so they
// bind to its DataContext), building one OxyPlot.Core PlotModel from them and drawing it at its size through
// OxyPlot.SkiaSharp. A change of InvalidateFlag, of its size or of an axis or series redraws it; ActualController
// holds the input bindings.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace OxyPlot.Wpf
{
    [ContentProperty("Series")]
    public class Plot : FrameworkElement
    {
        public static readonly DependencyProperty InvalidateFlagProperty =
            DependencyProperty.Register("InvalidateFlag", typeof(int), typeof(Plot), new PropertyMetadata(0, (d, e) => ((Plot)d).Redraw()));

        private readonly PlotModel _model = new PlotModel();
        private ImageSource _image;

        public Plot()
        {
            Series.CollectionChanged += Children_CollectionChanged;
            Axes.CollectionChanged += Children_CollectionChanged;
            SizeChanged += (sender, e) => Redraw();
        }

        public ObservableCollection<Series> Series { get; } = new ObservableCollection<Series>();

        public ObservableCollection<Axis> Axes { get; } = new ObservableCollection<Axis>();

        public int InvalidateFlag
        {
            get { return (int)GetValue(InvalidateFlagProperty); }
            set { SetValue(InvalidateFlagProperty, value); }
        }

        /// <summary>
        /// Nothing in this stub passes mouse or keyboard input to this controller, so its bindings
        /// never pan or zoom the plot as they do in OxyPlot.Wpf.
        /// </summary>
        public PlotController ActualController { get; } = new PlotController();

        public void ResetAllAxes()
        {
            _model.ResetAllAxes();
            Redraw();
        }

        /// <summary>Copies the axes' and series' properties onto the model and draws it anew.</summary>
        internal void Redraw()
        {
            foreach (Axis axis in Axes)
            {
                axis.CreateModel();
            }
            foreach (Series series in Series)
            {
                series.CreateModel();
            }
            Draw();
        }

        protected override IEnumerator LogicalChildren
        {
            get { return Axes.Cast<object>().Concat(Series).GetEnumerator(); }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (_image != null)
            {
                drawingContext.DrawImage(_image, new Rect(RenderSize));
            }
        }

        private void Children_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (FrameworkElement element in e.OldItems ?? new object[0])
            {
                RemoveLogicalChild(element);
            }
            foreach (FrameworkElement element in e.NewItems ?? new object[0])
            {
                AddLogicalChild(element);
            }
            _model.Axes.Clear();
            _model.Series.Clear();
            foreach (Axis axis in Axes)
            {
                _model.Axes.Add(axis.CreateModel());
            }
            foreach (Series series in Series)
            {
                _model.Series.Add(series.CreateModel());
            }
            Redraw();
        }

        private void Draw()
        {
            int width = (int)ActualWidth;
            int height = (int)ActualHeight;
            if (width <= 0 || height <= 0)
            {
                return;
            }
            ((IPlotModel)_model).Update(true);
            using (var stream = new MemoryStream())
            {
                // The plot is rendered as a bitmap of ActualWidth by ActualHeight pixels at 96
                // DPI, not drawn as vectors as OxyPlot.Wpf does, so on a display scaled above 96
                // DPI it is upsampled.
                OxyPlot.SkiaSharp.PngExporter.Export(_model, stream, width, height, 96);
                stream.Position = 0;
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                image.Freeze();
                _image = image;
            }
            InvalidateVisual();
        }
    }
}
