/*
 * Draws the whole route's altitude profile fitted to the control. It adds dashed lines with
 * distance labels at a quarter, half and three quarters of the maximum distance, and shows the
 * route name in the lower right corner. Member positions arrive through MemberDistanceChanged,
 * which moves or removes one icon per member; each icon is created on first use and kept in
 * _memberIcons across rebuilds. Icons of members allowed to skip can be dragged with the left
 * mouse button. The pointer's x is turned back into a distance and handed to the member, whose
 * icon is then repositioned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using alroVel.Training.Member;
using alroVel.Training.Profile;
using EvriNia.Helper;

namespace EvriNia.Routes.Training
{
    public class AltitudeChartView : AltitudeChartBaseView
    {
        private const double TEXT_BOTTOM = 3;
        private readonly FrameworkElement _userIcon;
        /// <summary>
        /// One icon per member; kept across rebuilds but emptied when the view model changes.
        /// </summary>
        private readonly Dictionary<dravivioITrainingProfileMember, FrameworkElement> _memberIcons;
        /// <summary>
        /// Reverse lookup from a draggable icon to its member; only members allowed to skip are
        /// entered.
        /// </summary>
        private readonly Dictionary<FrameworkElement, dravivioITrainingProfileMember> _draggableObjects;
        private readonly TextBlock _routeName;
        private Image _draggedObject;
        private dravivioITrainingProfileMember _draggedMemeber;

        public AltitudeChartView()
        {
            _userIcon = RouteImageHelper.UserImage(0);
            // ZIndex 1 keeps the local user's icon above other icons, which have the default 0.
            Panel.SetZIndex(_userIcon, 1);

            _memberIcons = new Dictionary<dravivioITrainingProfileMember, FrameworkElement>(4);
            _draggableObjects = new Dictionary<FrameworkElement, dravivioITrainingProfileMember>(4);

            // Top padding reserves room for icons, which are drawn above their point.
            _chartPadding.Top = _userIcon.Height;
            _chartPadding.Bottom = 18;

            _routeName = CreateChartTextBlock(null);
            Canvas.SetRight(_routeName, TEXT_BOTTOM);
            Canvas.SetBottom(_routeName, TEXT_BOTTOM);
            _staticCanvas.Children.Add(_routeName);

            // The handlers sit on _chart, so only presses on the chart canvas can start a drag.
            _chart.MouseLeftButtonDown += Control_MouseLeftButtonDown;
            _chart.MouseLeftButtonUp += Control_MouseLeftButtonUp;
            _chart.MouseMove += Control_MouseMove;
        }

        protected AltitudeChartViewModel ViewModel
        {
            get { return (AltitudeChartViewModel)base.ViewModel; }
        }

        protected override void OnViewModelChanged(
            AltitudeChartBaseViewModel oldBaseViewModel,
            AltitudeChartBaseViewModel baseViewModel)
        {
            var oldViewModel = oldBaseViewModel as AltitudeChartViewModel;
            var viewModel = baseViewModel as AltitudeChartViewModel;

            // Icons belong to the old members, so both maps are emptied here and
            // PositionMemberIcon recreates entries lazily.
            if (oldViewModel != null)
                oldViewModel.MemberDistanceChanged -= MemberDistanceChanged;
            if (viewModel != null)
                viewModel.MemberDistanceChanged += MemberDistanceChanged;

            _routeName.Text = viewModel == null ? null : viewModel.RouteName;
            _memberIcons.Clear();
            _draggableObjects.Clear();
            base.OnViewModelChanged(oldBaseViewModel, baseViewModel);
        }

        private void MemberDistanceChanged(object sender, MemberDistanceChangedEventArgs e)
        {
            // A removal takes the icon off the canvas; any other change moves the icon, creating
            // it on the first report.
            if (e.Removed)
                RemoveMemberIcon(e.Member);
            else
                PositionMemberIcon(e.Member);
        }

        protected override void BuildChart()
        {
            base.BuildChart();

            // base.BuildChart cleared the canvas, so kept icons are added again below before being
            // repositioned.
            if (!IsChartBuilt())
                return;

            // Labels are added here; the cleanup queued next runs later at Render priority, after
            // layout has given the labels their measured widths.
            BuildDistanceLinesIntoChart();

            // Clear text that is under the route name.
            Dispatcher.BeginInvoke((Action)(() => ClearTextUnderRouteName()),
                System.Windows.Threading.DispatcherPriority.Render);

            foreach (var icon in _memberIcons.Values)
                AddMemberIcon(icon);
            // Members are positioned in reverse order, and each new icon goes just before the user
            // icon, so earlier members come later in the children list and draw above later ones
            // at the same ZIndex.
            foreach (var member in ViewModel.Members.AsEnumerable().Reverse())
                PositionMemberIcon(member);

            // Without a local user, the user icon is placed at distance 0 on the route's starting
            // altitude.
            if (ViewModel.LocalUser == null)
                PositionMemberIcon(_userIcon, 0, ViewModel.GetAltitudeInDistance(0));
        }

        private void BuildDistanceLinesIntoChart()
        {
            double fontSize = (double)FindResource("VTFontSize");
            var unitSystem = ViewModel.UnitSystem;

            var maxDistance = DistanceBounds.Max;
            // Positions are fractions of DistanceBounds.Max, not of the range: a max of 40000
            // gives lines at 10000, 20000 and 30000.
            var percentages = new double[] { 0.25, 0.50, 0.75 };
            foreach (var percent in percentages)
            {
                var linedistance = maxDistance * percent;
                var line = CreateDistanceLine(linedistance, 2);
                _chart.Children.Add(line);

                var distance = UnitHelper.DistanceToStringAdvanced((float)linedistance, ViewModel.UnitSystem, 1);
                var text = CreateChartTextBlock(distance);
                // Each label starts 5 px right of its line and shares the route name's bottom
                // offset, which ClearTextUnderRouteName matches on.
                Canvas.SetLeft(text, line.X2 + 5);
                Canvas.SetBottom(text, TEXT_BOTTOM);
                _chart.Children.Add(text);
            }
        }

        private void ClearTextUnderRouteName()
        {
            // Removes any bottom-row label whose right edge reaches 6 px left of the route name.
            // For example, width 400 and a 120 px name give left 274; a label at 250 that is 30 px
            // wide ends at 280 and is removed.
            var left = SizeSnap.Width - _routeName.ActualWidth - 6;
            var textsUnderRoute = _chart.Children.Cast<UIElement>()
                .OfType<TextBlock>()
                .Where(t => t != _routeName
                    && Canvas.GetBottom(t) == TEXT_BOTTOM
                    && Canvas.GetLeft(t) + t.ActualWidth >= left)
                .ToArray();
            foreach (var textBlock in textsUnderRoute)
                _chart.Children.Remove(textBlock);
        }

        private void PositionMemberIcon(dravivioITrainingProfileMember member)
        {
            if (member == null)
                return;

            FrameworkElement memberImage = null;
            _memberIcons.TryGetValue(member, out memberImage);
            if (memberImage == null)
            {
                // The local user reuses the shared user icon; others get an image for their race
                // number.
                memberImage = member == ViewModel.LocalUser
                    ? _userIcon
                    : RouteImageHelper.UserImage(member.RaceNumber);

                _memberIcons[member] = memberImage;
                // Inserting before the user icon keeps it last among the canvas children.
                var indexOfUser = _chart.Children.IndexOf(_userIcon);
                if (indexOfUser >= 0)
                    _chart.Children.Insert(indexOfUser, memberImage);
                else
                    _chart.Children.Add(memberImage);
                if (member.IsSkipToDistanceAllowed())
                    _draggableObjects.Add(memberImage, member);
            }

            var distance = member.Distance;
            var altitude = ViewModel.GetMemberAltitude(member);
            PositionMemberIcon(memberImage, distance, altitude);
        }

        private void PositionMemberIcon(FrameworkElement icon, double distance, double altitude)
        {
            // Anchors the icon's bottom centre on the profile point.
            var x = NormalizeX(distance) - icon.Width / 2;
            var y = NormalizeY(altitude) - icon.Height;
            CanvasPosition(icon, x, y);
        }

        private void AddMemberIcon(FrameworkElement icon)
        {
            var indexOfUser = _chart.Children.IndexOf(_userIcon);
            if (indexOfUser >= 0)
                _chart.Children.Insert(indexOfUser, icon);
            else
                _chart.Children.Add(icon);
        }

        private void RemoveMemberIcon(dravivioITrainingProfileMember member)
        {
            if (member == null)
                return;

            FrameworkElement icon;
            _memberIcons.TryGetValue(member, out icon);
            if (icon != null)
            {
                _memberIcons.Remove(member);
                _draggableObjects.Remove(icon);
                _chart.Children.Remove(icon);
            }
        }

        private void Control_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (ViewModel == null)
                return;

            // A press on anything other than an Image ends any running drag.
            var image = e.Source as Image;
            if (image == null)
            {
                // Drop
                ReleaseDrag();
                return;
            }

            // Find draggables
            _draggableObjects.TryGetValue(image, out _draggedMemeber);
            if (_draggedMemeber == null)
            {
                // Drop
                ReleaseDrag();
                return;
            }

            // Drag
            if (!_chart.CaptureMouse())
            {
                ReleaseDrag();
                return;
            }

            _draggedObject = image;
            _chart.Cursor = Cursors.Hand;
            // Lifts the dragged icon to ZIndex 1 while the drag lasts.
            Panel.SetZIndex(_draggedObject, 1);
        }

        private void Control_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (_draggedObject == null || _draggedMemeber == null)
                return;

            // The position is taken relative to the control and ignored outside 0…SizeSnap.Width,
            // then mapped back to a distance with DenormalizeX.
            var position = e.GetPosition(this);
            if (position.X < 0 || position.X > SizeSnap.Width)
                return;

            var distance = DenormalizeX(position.X);
            // The member moves first; the icon then follows, using the member's updated distance.
            _draggedMemeber.SkipToDistance(distance);
            PositionMemberIcon(_draggedMemeber);
        }

        private void Control_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Drop
            ReleaseDrag();
        }

        private void ReleaseDrag()
        {
            // Nothing to undo unless a drag started.
            if (_draggedObject == null)
                return;

            _chart.Cursor = null;
            _chart.ReleaseMouseCapture();
            // Restores the default ZIndex.
            Panel.SetZIndex(_draggedObject, 0);

            _draggedObject = null;
            _draggedMemeber = null;
        }
    }
}
