/*
 * Extends OxyPlot's LineSeries so the area between the plotted points and the Y value zero is
 * filled with a translucent version of the series color. RenderLineAndMarkers draws the fill
 * polygon first and then draws on top of it. Below full opacity it draws the normal line and
 * markers; at full opacity it draws only the markers. UpdateMaxMin pins the Y minimum to zero,
 * which is the level the fill reaches down to.
 */
using System;
using System.Collections.Generic;
using OxyPlot;
using OxyPlot.Series;

namespace EvriNia.Controls.Graph
{
    /// <summary>
    /// Area series.
    /// </summary>
    public class AreaSeries : LineSeries
    {
        #region Constants
        public const double DefaulFillOpacity = 1.0d;
        #endregion

        #region Fields
        private double _fillOpacity = DefaulFillOpacity;
        #endregion

        #region Properties
        /// <summary>
        /// fill opacity.
        /// </summary>
        /// <remarks>0 - 1</remarks>
        public double FillOpacity
        {
            get { return _fillOpacity; }
            set
            {
                // Both ends are accepted: 0 turns the fill off, and 1 makes it fully opaque and
                // suppresses the line drawing below.
                if (value < 0.0d || value > 1.0d)
                    throw new ArgumentOutOfRangeException();

                _fillOpacity = value;
            }
        }
        #endregion

        #region Methods
        protected override void RenderLineAndMarkers(IRenderContext rc, IList<ScreenPoint> pointsToRender)
        {
            // draw filled
            if (_fillOpacity > 0.0d && pointsToRender.Count > 1)
            {
                // Screen Y of the data value zero. The polygon is closed down to this horizontal
                // line.
                var min = YAxis.Transform(0.0d);
                var points = new List<ScreenPoint>(pointsToRender.Count + 2);

                // The polygon drops from the first point to the baseline and rises back from the
                // last. Example: points (10,50),(20,30) with baseline 100 give
                // (10,100),(10,50),(20,30),(20,100).
                points.Add(new ScreenPoint(pointsToRender[0].X, min));
                points.AddRange(pointsToRender);
                points.Add(new ScreenPoint(pointsToRender[pointsToRender.Count - 1].X, min));

                var fillColor = GetSelectableFillColor(ActualColor);
                // Opacity becomes the alpha byte, replacing the color's alpha. For example, 0.5
                // gives 127.5, which Convert.ToByte rounds to 128.
                fillColor = OxyColor.FromAColor(Convert.ToByte(255.0d * _fillOpacity), fillColor);

                rc.DrawPolygon(points, fillColor, fillColor, StrokeThickness, EdgeRenderingMode, LineStyle.GetDashArray(), LineJoin);
            }

            // draw line and markers
            if (_fillOpacity < 1.0d)
            {
                // Below full opacity the ordinary line and markers are drawn over the fill. At
                // full opacity the polygon outline, stroked in the fill color, takes the place of
                // the line.
                base.RenderLineAndMarkers(rc, pointsToRender);
            }
            // draw markers
            else if (MarkerType != MarkerType.None)
            {
                // A marker start point is passed only when marker resolution is used; otherwise
                // the default point is passed.
                var markerStartPoint = MarkerResolution > 0 ? this.Transform(MinX, MinY) : default(ScreenPoint);
                
                rc.DrawMarkers(pointsToRender, MarkerType, MarkerOutline, MarkerSize, ActualMarkerFill, MarkerStroke, MarkerStrokeThickness, EdgeRenderingMode, MarkerResolution, markerStartPoint);
            }
        }

        protected override void UpdateMaxMin()
        {
            base.UpdateMaxMin();

            // Overrides whatever minimum the base computed, so negative data still gets a Y range
            // starting at zero.
            MinY = 0.0d;
        }
        #endregion
    }
}
