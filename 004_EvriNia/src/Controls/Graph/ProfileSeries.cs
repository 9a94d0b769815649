/*
 * OxyPlot series that draws ProfileValue bars taken from ItemsSource. UpdateData collects the
 * values, and UpdateMaxMin sizes the axes to their time spans and sizes with Y starting at zero.
 * Render picks one painter from the fill settings and passes every value to it in list order. A
 * null Fill selects the gradient painter.
 */
using System;
using System.Windows.Media;
using System.Collections.Generic;
using System.Linq;
using OxyPlot;
using OxyPlot.Series;

namespace EvriNia.Controls.Graph
{
    /// <summary>
    /// Profile series.
    /// </summary>
    public class ProfileSeries : XYAxisSeries
    {
        #region Fields
        /// <summary>
        /// Held for the series' lifetime, so cached gradient images are reused from one render to
        /// the next.
        /// </summary>
        private readonly GradientImageFactory _imageFactory = new GradientImageFactory();
        private Color? _fill;
        private Color? _fillHistory;
        private TimeSpan? _elapsedTime;
        private double _thresholdSize;
        private List<ProfileValue> _values = new List<ProfileValue>(0);
        #endregion

        #region Properties

        public Color? Fill
        {
            get { return _fill; }
            set { _fill = value; }
        }

        public Color? FillHistory
        {
            get { return _fillHistory; }
            set { _fillHistory = value; }
        }

        public TimeSpan? ElapsedTime
        {
            get { return _elapsedTime; }
            set { _elapsedTime = value; }
        }

        public double ThresholdSize
        {
            get { return _thresholdSize; }
            set { _thresholdSize = value; }
        }
        #endregion

        #region Methods
        protected override void UpdateData()
        {
            var source = ItemsSource;

            if (source == null)
                _values = new List<ProfileValue>(0);
            else
                _values = new List<ProfileValue>(source.OfType<ProfileValue>());
        }

        protected override void UpdateMaxMin()
        {
            base.UpdateMaxMin();

            // X covers each bar from start to end. Negative sizes stretch the Y range downward,
            // but the next line resets MinY to 0.
            InternalUpdateMaxMin(_values, value => value.Time.TotalSeconds, value => (value.Time + value.Duration).TotalSeconds,
                value => value.Size < 0d ? value.Size : 0d, value => value.Size < 0d ? 0d : value.Size);
            MinY = 0d;
        }

        public override void Render(IRenderContext rc)
        {
            var count = _values.Count;

            if (count <= 0)
                return;

            var rect = GetClippingRect();

            if (rect.Width <= 0d || rect.Height <= 0d)
                return;

            ProfilePainter painter;

            if (_fill != null)
            {
                // The history painter is used only when both colors and a positive elapsed time
                // are set and the two colors differ. Otherwise one solid color is used.
                if (_fillHistory != null && _elapsedTime != null && _elapsedTime.Value > TimeSpan.Zero && _fill.Value != _fillHistory.Value)
                    painter = ProfilePainter.CreateSolidWithHistory(this, rc, rect, _fill.Value, _fillHistory.Value, _elapsedTime.Value);
                else
                    painter = ProfilePainter.CreateSolid(this, rc, rect, _fill.Value);
            }
            else
            {
                // The gradient cap is 1.5 times the threshold. For example, a threshold of 250
                // gives 375.
                var capSize = _thresholdSize * 1.5d;

                painter = ProfilePainter.CreateGradient(this, rc, rect, capSize, _imageFactory);
            }

            for (var i = 0; i < count; i++)
                painter.Render(_values[i]);
        }
        #endregion
    }
}
