/*
 * Paints one ProfileValue at a time as a bar in the data space of an OxyPlot series, restricted to
 * a clipping rectangle. The three private subclasses are reachable only through the static Create
 * methods. Solid fills bars with one color. SolidWithHistory splits each bar at a time point and
 * gives the earlier part a second color. Gradient stretches a cached gradient bitmap over each
 * bar. All of them use Transform to turn a value's time span and size into a screen rectangle.
 */
using System;
using System.Windows.Media;
using OxyPlot;
using OxyPlot.Series;

namespace EvriNia.Controls.Graph
{
    /// <summary>
    /// Profile value painter.
    /// </summary>
    public abstract class ProfilePainter
    {
        #region Fields
        protected readonly XYAxisSeries _series;
        protected readonly IRenderContext _context;
        protected readonly OxyRect _clippingRect;
        #endregion

        #region Initialization
        protected ProfilePainter(XYAxisSeries series, IRenderContext context, OxyRect clippingRect)
        {
            if (series == null)
                throw new ArgumentNullException("series");
            if (context == null)
                throw new ArgumentNullException("context");

            _series = series;
            _context = context;
            _clippingRect = clippingRect;
        }
        #endregion

        #region Solid
        private class Solid : ProfilePainter
        {
            #region Fields
            protected readonly OxyColor _fill;
            #endregion

            #region Initialization
            public Solid(XYAxisSeries series, IRenderContext context, OxyRect clippingRect, Color fill) : base(series, context, clippingRect)
            {
                _fill = fill.ToOxy();
            }
            #endregion

            #region Methods
            protected void Render(ProfileValue value, OxyColor fill)
            {
                var rect = Transform(value);

                // Bars with no horizontal overlap with the clip area, or less than one pixel tall,
                // are skipped.
                if (rect.Intersect(_clippingRect).Width <= 0d)
                    return;
                if (rect.Height < 1d)
                    return;

                // Width is rounded up to a whole pixel. For example, 12.3 becomes 13.
                rect = new OxyRect(rect.Left, rect.Top, Math.Ceiling(rect.Width), rect.Height);
                // The bottom edge is rounded up and then pulled in one pixel. For example, 200.4
                // becomes 200 and 200.0 becomes 199.
                rect = OxyRect.Create(rect.Left, rect.Top, rect.Right, Math.Ceiling(rect.Bottom) - 1d);

                // Fill and stroke use the same color with zero thickness, and the rectangle is
                // clipped before drawing.
                _context.DrawRectangle(rect.Clip(_clippingRect), fill, fill, 0d, _series.EdgeRenderingMode);
            }

            public override void Render(ProfileValue value)
            {
                Render(value, _fill);
            }
            #endregion
        }
        #endregion

        #region SolidWithHistory
        private class SolidWithHistory : Solid
        {
            #region Fields
            private readonly OxyColor _fillHistory;
            private readonly TimeSpan _currentTime;
            #endregion

            #region Initialization
            public SolidWithHistory(XYAxisSeries series, IRenderContext context, OxyRect clippingRect, Color fill, Color fillHistory, TimeSpan currentTime) : base(series, context, clippingRect, fill)
            {
                _fillHistory = fillHistory.ToOxy();
                _currentTime = currentTime;
            }
            #endregion

            #region Methods
            public override void Render(ProfileValue value)
            {
                if (value == null)
                    throw new ArgumentNullException("value");

                ProfileValue before;
                ProfileValue after;

                // The part of the bar before the current time gets the history color and the rest
                // gets the normal fill. Either part may be absent.
                value.Split(_currentTime, out before, out after);

                if (before != null)
                    Render(before, _fillHistory);

                if (after != null)
                    Render(after, _fill);
            }
            #endregion
        }
        #endregion

        #region Gradient
        private class Gradient : ProfilePainter
        {
            #region Fields
            private readonly int _capHeight;
            private readonly GradientImageFactory _imageFactory;
            #endregion

            #region Initialization
            public Gradient(XYAxisSeries series, IRenderContext context, OxyRect clippingRect, double capSize, GradientImageFactory imageFactory) : base(series, context, clippingRect)
            {
                if (imageFactory == null)
                    throw new ArgumentNullException("imageFactory");

                // Cap height in pixels is the screen distance between Y value 0 and capSize. For
                // example, screen Y 300 and 100 give 200. A negative distance is clamped to 0.
                var size = Convert.ToInt32(series.YAxis.Transform(0d) - series.YAxis.Transform(capSize));
                
                _capHeight = Math.Max(0, size);
                _imageFactory = imageFactory;
            }
            #endregion

            #region Methods
            public override void Render(ProfileValue value)
            {
                var rect = Transform(value);

                if (rect.Intersect(_clippingRect).Width <= 0d)
                    return;

                // Height is rounded to whole pixels to form the cache key. A bar 0.4 pixels tall
                // rounds to 0 and is skipped.
                var height = Convert.ToInt32(rect.Height);

                if (height <= 0)
                    return;

                // A one-pixel-wide image is requested and stretched to the bar width by DrawImage.
                // Every bar uses the same cap height.
                var imageParams = new GradientImageParams(1, height, _capHeight);
                var image = _imageFactory.GetImage(imageParams);

                rect = new OxyRect(rect.Left, rect.Top, Math.Ceiling(rect.Width), rect.Height);

                // The clip is set only for this draw and reset when the using block ends. The
                // image is drawn at full opacity without interpolation.
                using (_context.AutoResetClip(_clippingRect)) _context.DrawImage(image, rect.Left, rect.Top, rect.Width, rect.Height, 1d, false);
            }
            #endregion
        }
        #endregion

        #region Methods
        public abstract void Render(ProfileValue value);

        public static ProfilePainter CreateSolid(XYAxisSeries series, IRenderContext context, OxyRect clippingRect, Color fill)
        {
            return new Solid(series, context, clippingRect, fill);
        }

        public static ProfilePainter CreateSolidWithHistory(XYAxisSeries series, IRenderContext context, OxyRect clippingRect, Color fill, Color fillHistory, TimeSpan currentTime)
        {
            return new SolidWithHistory(series, context, clippingRect, fill, fillHistory, currentTime);
        }

        public static ProfilePainter CreateGradient(XYAxisSeries series, IRenderContext context, OxyRect clippingRect, double capSize, GradientImageFactory imageFactory)
        {
            return new Gradient(series, context, clippingRect, capSize, imageFactory);
        }
        #endregion

        #region Common methods
        protected OxyRect Transform(ProfileValue value)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            // The bar spans from the value's start time to its end on X and from 0 to its size on
            // Y. OxyRect.Create orders the corners, so negative sizes give a rectangle below zero.
            var start = value.Time.TotalSeconds;
            var from = 0d;
            var finish = value.Time.TotalSeconds + value.Duration.TotalSeconds;
            var to = value.Size;

            var p1 = _series.Transform(start, from);
            var p2 = _series.Transform(finish, to);

            return OxyRect.Create(p1.X, p1.Y, p2.X, p2.Y);
        }
        #endregion
    }
}
