/*
 * Shows a close-up, scrolling section of the altitude profile that keeps the local user's position
 * pinned under a fixed icon near the upper left. SetSizeSnap enlarges the drawing to one pixel per
 * distance unit and 3.97 pixels per altitude unit. It pads a full control width on the right and
 * half the height above and below. ShiftChart then translates the chart canvas so that the user's
 * point lands at the padded origin. A change in the user's distance only shifts the canvas, while
 * other view model changes rebuild it. Slope-change lines are kept as virtual children and are
 * created or removed after each shift, at background priority, by whether their distance is in
 * view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using alroVel.Training.Member;
using EvriNia.Controls;
using EvriNia.Helper;
using EvriNia.Training.CurrentDataPanel;

namespace EvriNia.Routes.Training
{
    public class AltitudeChartDetailView : AltitudeChartBaseView
    {
        private const double _leftIconOffset = 10;
        /// <summary>
        /// Pixels per altitude unit in the enlarged drawing.
        /// </summary>
        private const double _altitudeScale = 3.97;
        private readonly System.Windows.Shapes.Path _userIcon;
        private readonly TextBlock _slopeText;
        private readonly double _slopeTextHeight;
        private readonly TextBlock _userNameText;
        private readonly CurrentGearsSimpleView _gearsText;
        private readonly TranslateTransform _translateTransform;
        private MinMax<double> _visibleDistanceRange;
        /// <summary>
        /// Must stay ordered by ascending distance, as built from SlopeChanges, for the single pass
        /// in ShowVirtualChildren.
        /// </summary>
        private readonly List<AltitudeChartVirtualChild> _virtualChildren = new List<AltitudeChartVirtualChild>(32);

        public AltitudeChartDetailView()
        {
            OpacityMask = CreateOpacityMask();
            _translateTransform = new TranslateTransform();
            // Scrolling is done by this transform alone, so moving along the route needs no
            // rebuild.
            _chart.RenderTransform = _translateTransform;

            Effect effect = new DropShadowEffect { ShadowDepth = 0, BlurRadius = 4, Color = Colors.White };

            _userIcon = UIImageHelper.GetPathIcon("vt_bike_arrow_down", true);
            _userIcon.Fill = Brushes.Black;
            _userIcon.Height = 36;
            _userIcon.Effect = effect;
            Canvas.SetLeft(_userIcon, _leftIconOffset);
            _staticCanvas.Children.Add(_userIcon);

            _slopeTextHeight = 36;
            _slopeText = new TextBlock()
            {
                FontSize = _slopeTextHeight,
                Foreground = _userIcon.Fill,
                FontWeight = FontWeights.Bold,
                Effect = effect
            };
            // Places the slope text 2 px right of the icon.
            Canvas.SetLeft(_slopeText, _leftIconOffset + _userIcon.Width + 2);
            _staticCanvas.Children.Add(_slopeText);

            _userNameText = CreateChartTextBlock(null);
            Canvas.SetLeft(_userNameText, 12);
            Canvas.SetBottom(_userNameText, 3);
            _staticCanvas.Children.Add(_userNameText);

            _gearsText = new CurrentGearsSimpleView();
            var tb = _gearsText.TextBlock;
            tb.Foreground = _chartTextBrush;
            tb.FontSize = UIHelper.GetResource<double>("VTBigFontSize");
            tb.FontWeight = FontWeights.Bold;
            Canvas.SetRight(_gearsText, 3);
            Canvas.SetBottom(_gearsText, 3);
            _staticCanvas.Children.Add(_gearsText);

            // SetSizeSnap overwrites Top on the first size change; Left keeps the icon's centre as
            // the chart's left origin.
            _chartPadding.Top = _userIcon.Height;
            _chartPadding.Left = _userIcon.Width / 2 + _leftIconOffset;
        }

        protected AltitudeChartDetailViewModel ViewModel
        {
            // Base ViewModel cast to the detail type; null stays null.
            get { return (AltitudeChartDetailViewModel)base.ViewModel; }
        }

        protected override void OnViewModelChanged(AltitudeChartBaseViewModel oldBaseViewModel, AltitudeChartBaseViewModel baseViewModel)
        {
            // The base setter has already stored the new view model, so this reads the new one.
            // The base call comes last because it triggers the rebuild.
            var viewModel = ViewModel;
            _userNameText.Text = viewModel == null || !viewModel.ShowUserName ? null : ((dravivioITrainingMember)viewModel.LocalUser).MemberName;
            var gearsModel = viewModel?.Gears;
            VTBind.BindModel(_gearsText, gearsModel);
            base.OnViewModelChanged(oldBaseViewModel, baseViewModel);
        }

        protected override void SetSizeSnap()
        {
            base.SetSizeSnap();
            // A right padding of one full control width lets the chart scroll until the route end
            // reaches the pinned origin; the half-height top and bottom padding does the same
            // vertically.
            _chartPadding.Right = SizeSnap.Width;
            _chartPadding.Top = SizeSnap.Height / 2;
            _chartPadding.Bottom = SizeSnap.Height / 2;
            var userIconYPos = SizeSnap.Height / 2 - _userIcon.Height;
            Canvas.SetTop(_userIcon, userIconYPos);
            Canvas.SetTop(_slopeText, userIconYPos - 0.25 * _slopeTextHeight);
            // Width = distance range + paddings, so the inner width in NormalizeX equals the
            // distance range, one pixel per distance unit. For example, bounds 0–5000 give an
            // inner width of 5000.
            var chartWidth = DistanceBounds.Max - DistanceBounds.Min + _chartPadding.Right + _chartPadding.Left;
            SetSizeSnapWidth(chartWidth);

            // The inner height becomes the altitude range × 3.97; a range of 100 gives 397 px.
            var chartHeight = (AltitudeBounds.Max - AltitudeBounds.Min) * _altitudeScale + _chartPadding.Top + _chartPadding.Bottom;
            SetSizeSnapHeight(chartHeight);
        }

        protected override void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Position updates only move the canvas; every other property triggers a rebuild.
            if (e.PropertyName == nameof(AltitudeChartDetailViewModel.LocalUserDistance))
            {
                ShiftChart();
                return;
            }
            base.ViewModel_PropertyChanged(sender, e);
        }

        protected override void ClearChart()
        {
            base.ClearChart();
            // The virtual children describe visuals on the cleared canvas, so they are dropped as
            // well and BuildChart recreates them.
            _virtualChildren.Clear();
        }

        protected override void BuildChart()
        {
            base.BuildChart();

            if (!IsChartBuilt())
                return;

            BuildVirtualSlopeLines();

            ShiftChart();
        }

        private void ShiftChart()
        {
            var x = ViewModel.LocalUserDistance;
            var y = ViewModel.LocalUserAltitude;
            var centerX = NormalizeX(x);
            var centerY = NormalizeY(y);

            // Moves the user's mapped point to (Left, Top) padding. At 1 px per distance unit,
            // user distance 500 with bounds starting at 0 gives centerX = Left + 500 and X = −500.
            _translateTransform.X = -centerX + _chartPadding.Left;
            _translateTransform.Y = -centerY + _chartPadding.Top;

            // Distances at the control's left and right edges. With the example above, the range
            // starts at 500 − Left and spans ActualWidth distance units.
            _visibleDistanceRange.Min = DenormalizeX(-_translateTransform.X);
            _visibleDistanceRange.Max = DenormalizeX(-_translateTransform.X + ActualWidth);

            var slope = ViewModel.LocalUserSlope;
            // The custom format prints a sign and one decimal: 3.46 gives "+3.5 %", −2 gives "-2.0
            // %", and 0 uses the first section, giving "+0.0 %".
            var slopeText = $"{slope:+0.0;-0.0} %";
            _slopeText.Text = slopeText;

            // Build only visible virtual child windows.
            Dispatcher.BeginInvoke(
                new Action(() => ShowVirtualChildren()),
                System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Walks the children once with three states: 0 before the visible range, 1 inside it, 2
        /// past it. Children in view get a visual created and added; all others have theirs removed
        /// and disposed. For example, a range of 400–900 with children at 300, 500 and 1000 keeps
        /// only the line at 500.
        /// </summary>
        private void ShowVirtualChildren()
        {
            if (_virtualChildren.Count <= 0)
                return;

            var hideMinBufferDistance = _visibleDistanceRange.Min;
            var visibleMaxDistance = _visibleDistanceRange.Max;
            int state = 0;

            foreach (var vChild in _virtualChildren)
            {
                if (state == 0 && vChild.Distance >= hideMinBufferDistance)
                    state = 1;
                if (state == 1 && vChild.Distance > visibleMaxDistance)
                    state = 2;

                var visual = vChild.Visual;
                if (state == 1)
                {
                    // This visual is visible
                    if (visual == null)
                    {
                        visual = vChild.CreateVisual();
                        _chart.Children.Add(visual);
                    }
                }
                else
                {
                    // This visual is overflow
                    if (visual != null)
                    {
                        _chart.Children.Remove(visual);
                        vChild.DisposeVisual();
                    }
                }
            }
        }

        private void BuildVirtualSlopeLines()
        {
            // Get all slope change points
            // Build virtual children.

            var distances = ViewModel.SlopeChanges;
            var n = distances.Count;
            if (n <= 0)
                return;

            // Grows the capacity once, before the n lines are added.
            if (_virtualChildren.Capacity < n)
                _virtualChildren.Capacity = n;

            foreach (var distance in distances)
            {
                _virtualChildren.Add(new VirtualSlopeLine(distance, this));
            }
        }

        /// <summary>
        /// Vertical mask in relative units: opaque from 10% of the height downward, fading toward
        /// transparent across the top band, so the upper edge of the drawing fades out.
        /// </summary>
        private Brush CreateOpacityMask()
        {
            return new LinearGradientBrush()
            {
                StartPoint = new Point(0, 0.1),
                EndPoint = new Point(0, -0.025),
                GradientStops =
                {
                    new GradientStop(Colors.Black, 0.0),
                    new GradientStop(Colors.Transparent, 1.0),
                }
            };
        }

        /// <summary>
        /// Deferred slope line; the actual line is created only when its distance comes into view.
        /// </summary>
        private class VirtualSlopeLine : AltitudeChartVirtualChild
        {
            private AltitudeChartDetailView _parent;

            internal VirtualSlopeLine(double distance, AltitudeChartDetailView parent)
                : base(distance)
            {
                _parent = parent;
            }

            public override UIElement CreateVisual()
            {
                // Stores the created line in Visual so that ShowVirtualChildren can later remove
                // and dispose it.
                return Visual = _parent.CreateDistanceLine(Distance, 1);
            }
        }
    }
}
