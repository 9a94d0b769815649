/*
 * Builds the pre-training page with its own right bar and a main window config that hides the
 * horizontal scroll bar. Each route constructor binds a new PretrainingViewModel and passes the
 * route overview to the right bar's view model. The full-route constructor also hands the full
 * route to the bound view model.
 */
using System.Windows;
using alroVel;
using alroVel.Route;
using EvriNia.Controls;
using EvriNia.Main;

namespace EvriNia.Routes.PreTraining
{
    public partial class PretrainingView : IHasRightBar, IHasMainWindowConfig
    {
        private readonly MainWindowConfig _config;
        private readonly FrameworkElement _rightBar;

        public PretrainingView()
        {
            InitializeComponent();
            _config = new MainWindowConfig();
            _config.ScrollBarConfig.HorizontalScrollBar = false;
            _rightBar = new PretrainingRightBarView();
        }

        public PretrainingView(dravivioRouteOverview route)
            : this()
        {
            // Chaining to the parameterless constructor creates the right bar before InitViewModel
            // uses it.
            InitViewModel(route);
        }

        public PretrainingView(dravivioRoute fullRoute)
            : this()
        {
            Preconditions.CheckArgumentNotNull(fullRoute, nameof(fullRoute));
            InitViewModel(fullRoute.OverView);
            // The view model is read back after InitViewModel has bound it, so the full route
            // reaches that same instance.
            var viewModel = this.GetBindModel<PretrainingViewModel>();
            viewModel.SetFullRoute(fullRoute);
        }

        public MainWindowConfig MainWindowConfig => _config;

        public FrameworkElement RightBar => _rightBar;

        /// <summary>
        /// The route is set on the right bar's existing view model rather than on a new one.
        /// </summary>
        private void InitViewModel(dravivioRouteOverview route)
        {
            this.BindModel(new PretrainingViewModel(route));
            var viewModel = _rightBar.GetBindModel<PretrainingRightBarViewModel>();
            viewModel.SetData(route);
        }
    }
}
