/*
 * Shows a challenge's information page and handles clicks on its listed routes and workouts. A
 * single click resolves the clicked item's DataContext to a route or workout. It then either
 * closes the open detail popup or opens a RouteDetailView or WorkoutDetailView inside gPanel,
 * placed under the item. A double click removes any popup and asks InfoViewModel to navigate to
 * the item's pretraining view. The file also holds MonthlyChallengesView and its model, which pair
 * a challenge array with a month-and-year caption.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using alroVel.Challenge;
using EvriNia.Controls;
using alroVel.Route;
using alroVel.Workout;

namespace EvriNia.Challenges
{
    /// <summary>
    /// Interaction logic for InfoView.xaml
    /// </summary>
    public partial class InfoView : UserControl
    {
        /// <summary>
        /// Popup currently added to gPanel for a clicked route or workout, or null when none is
        /// open. CloseDetail closes and clears both fields, and OpenDetail sets the one it creates.
        /// </summary>
        private Routes.RouteDetailView _routeDetail = null;
        private Workouts.WorkoutDetailView _workoutDetail = null;

        public InfoView(dravivioChallengeInfo challengeInfo)
        {
            ViewModel = new InfoViewModel(challengeInfo);
            VTBind.BindModel(this, ViewModel);

            InitializeComponent();
        }

        /// <summary>
        /// Kept so a double click can ask the model to navigate to the item's pretraining view.
        /// </summary>
        private InfoViewModel ViewModel { get; set; }

        /// <summary>
        /// A single click toggles the popup: if one of the same kind is open, the click closes it;
        /// otherwise a new popup opens anchored to the item.
        /// </summary>
        private void Item_MouseClick(object sender, MouseButtonEventArgs e) {
            dravivioRouteOverview route;
            dravivioWorkout workout;
            GetItemDataSource(sender as FrameworkElement, out route, out workout);
            var item = sender as FrameworkElement;

            // This return also covers a sender that is not a FrameworkElement, because
            // GetItemDataSource returns two nulls for it. That guarantees item is non-null below.
            if (route == null && workout == null)
                return;

            if (IsDetailOpened(route, workout))
            {
                CloseDetail();
                return;
            }

            // The anchor is the bottom centre of the clicked item, in this control's coordinates,
            // and OpenDetail converts it to gPanel's. For a 200×40 item this is the item's point
            // (100, 40).
            Point position = item.TranslatePoint(new Point(item.ActualWidth / 2, item.ActualHeight), this);
            OpenDetail(position, route, workout);
        }

        private void Item_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The handler also runs on the first click; only the second click of a double click
            // goes on.
            if (e.ClickCount < 2)
                return;

            dravivioRouteOverview route;
            dravivioWorkout workout;
            GetItemDataSource(sender as FrameworkElement, out route, out workout);
            if (route == null && workout == null)
                return;

            // Removes any popup the first click opened before navigating away.
            CloseDetail();

            // A route takes precedence over a workout if the item resolved to both.
            if (route != null) {
                ViewModel.OpenRoute(route);
                return;
            }

            if (workout != null)
            {
                ViewModel.OpenWorkout(workout);
            }
        }

        /// <summary>
        /// Resolves an item's DataContext. A RequiredRoute is unwrapped to its Route; any other
        /// source is tried as a route overview and as a workout. A null item or an unrelated source
        /// leaves both outputs null.
        /// </summary>
        private void GetItemDataSource(FrameworkElement item, out dravivioRouteOverview route, out dravivioWorkout workout)
        {
            route = null;
            workout = null;

            if (item == null)
                return;

            object source = item.DataContext;
            if (source is RequiredRoute)
            {
                route = (source as RequiredRoute).Route;
                return;
            }

            route = source as dravivioRouteOverview;
            workout = source as dravivioWorkout;
        }

        /// <summary>
        /// Matches by kind only, not by item. While any route popup is in gPanel, clicking a
        /// different route also returns true, so that click closes the popup instead of opening one
        /// for the new route.
        /// </summary>
        private bool IsDetailOpened(dravivioRouteOverview route, dravivioWorkout workout) {
            if (route != null && _routeDetail != null && gPanel.Children.Contains(_routeDetail))
                return true;
            if (workout != null && _workoutDetail != null && gPanel.Children.Contains(_workoutDetail))
                return true;

            return false;
        }

        private void CloseDetail() {
            if (_routeDetail != null) {
                _routeDetail.Close();
                _routeDetail = null;
            }
            if (_workoutDetail != null)
            {
                _workoutDetail.Close();
                _workoutDetail = null;
            }
        }

        /// <summary>
        /// Closes any previous popup first, so at most one popup is shown at a time.
        /// </summary>
        private void OpenDetail(Point position, dravivioRouteOverview route, dravivioWorkout workout) {
            CloseDetail();
            // The incoming point is relative to this control; the popup is placed in gPanel, so
            // the point is converted to gPanel's coordinates.
            position = TranslatePoint(position, gPanel);

            FrameworkElement element = null;

            if (route != null)
            {
                element = _routeDetail = new Routes.RouteDetailView(route, position, false, false);
            }
            if (workout != null)
            {
                element = _workoutDetail = new Workouts.WorkoutDetailView(workout, position, false);
            }

            if (element == null)
                return;

            element.Margin = element.Margin;
            gPanel.Children.Add(element);
        }
    }



    public partial class MonthlyChallengesView : UserControl
    {
        public MonthlyChallengesView(dravivioChallengeInfo[] challenges, int month, int year)
        {
            this.DataContext = new MonthlyChallengesViewModel(challenges, month, year);
            InitializeComponent();
        }
    }

    /// <summary>
    /// Both values are computed once in the constructor, and this class raises no change
    /// notifications of its own.
    /// </summary>
    public class MonthlyChallengesViewModel : Caliburn.Micro.PropertyChangedBase {
        public MonthlyChallengesViewModel(dravivioChallengeInfo[] challenges, int month, int year) {
            this.challenges = challenges;
            var monthName = Helper.DateHelper.GetMonthName(month);
            // The caption is the name returned by DateHelper.GetMonthName, a space, then the year.
            date = string.Format("{0} {1}", monthName, year);
        }

        private string date;
        /// <summary>
        /// The constructor overwrites this empty-array initializer with its argument.
        /// </summary>
        private dravivioChallengeInfo[] challenges = new dravivioChallengeInfo[0];

        public IEnumerable<dravivioChallengeInfo> Challenges { get { return challenges; } }
        public string Date { get { return date; } }
    }
}
