/*
 * Lists created routes and manages a single detail popup on gPanel. A click toggles the popup for
 * that item, opening it below the item's centre. A double click closes any popup and hands the
 * route to the view model for pretraining. The constructor links the right bar's view model into
 * this view's model, whose setter hooks up the filter callback.
 */
using alroVel.Route;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EvriNia.Controls;
using EvriNia.Main;

namespace EvriNia.Routes.Created
{
    public partial class CreatedRoutesView : UserControl, IHasRightBar, IHasMainWindowConfig
    {
        public FrameworkElement RightBar => _rightBar;
        public MainWindowConfig MainWindowConfig => _mainWindowConfig;

        private readonly RightBarView _rightBar;
        private readonly MainWindowConfig _mainWindowConfig;

        public CreatedRoutesView()
        {
            _rightBar = new RightBarView();
            _mainWindowConfig = new MainWindowConfig();
            _mainWindowConfig.ScrollBarConfig.HorizontalScrollBar = false;

            InitializeComponent();

            ((CreatedRoutesViewModel)VTBind.GetBindModel(this)).RightBar = (RightBarViewModel)VTBind.GetBindModel(_rightBar);
        }

        private CreatedRoutesViewModel ViewModel => DataContext as CreatedRoutesViewModel;

        private void Item_MouseClick(object sender, RoutedEventArgs e)
        {
            var grid = (FrameworkElement)sender;
            var route = grid.DataContext as dravivioRouteOverview;
            if (route == null) return;

            if (IsDetailOpened(route))
            {
                CloseDetail();
                return;
            }

            // The anchor is the item's bottom centre in this view's coordinates, and OpenDetail
            // then translates it into gPanel.
            Point p = grid.TranslatePoint(new Point(grid.ActualWidth / 2, grid.ActualHeight), this);
            OpenDetail(p, route);
        }

        private void Item_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Ignores the first click of a double click, so it only acts once the count reaches 2.
            if (e.ClickCount < 2) return;

            var grid = (FrameworkElement)sender;
            var route = grid.DataContext as dravivioRouteOverview;
            if (route == null) return;
            CloseDetail();
            ViewModel.ShowPretraining(route);
        }

        private CreatedRouteDetailView _detail;
        /// <summary>
        /// True only when a popup exists and its route equals the given one by ==.
        /// </summary>
        public bool IsDetailOpened(dravivioRouteOverview route)
        {
            return _detail != null && _detail.Route == route;
        }

        private void OpenDetail(Point position, dravivioRouteOverview route)
        {
            // Closing first keeps at most one popup in gPanel.
            CloseDetail();
            position = this.TranslatePoint(position, gPanel);
            _detail = new CreatedRouteDetailView(route, position);
            gPanel.Children.Add(_detail);
        }

        private void CloseDetail()
        {
            gPanel.Children.Remove(_detail);
            _detail = null;
        }
    }
}
