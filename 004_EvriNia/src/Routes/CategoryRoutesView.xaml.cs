/*
 * Shows the routes of one category, with a route filter as its right bar and the horizontal scroll
 * bar turned off. After InitializeComponent it binds a new CategoryRoutesViewModel to this view
 * and hands it the filter's bound model.
 */
using System.Windows;
using System.Windows.Controls;
using EvriNia.Controls;
using EvriNia.Main;

namespace EvriNia.Routes
{
    /// <summary>
    /// Interaktionslogik für CategoryRoutesView.xaml
    /// </summary>
    public partial class CategoryRoutesView : UserControl, IHasRightBar, IHasMainWindowConfig
    {
        private RouteFilterView _filter;
        private MainWindowConfig _config;

        public CategoryRoutesView(alroVel.Category.dravivioCategory category)
        {
            _filter = new RouteFilterView();
            _config = new MainWindowConfig
            {
                ScrollBarConfig = new ScrollBarConfig {HorizontalScrollBar = false}
            };

            InitializeComponent();

            var model = new CategoryRoutesViewModel(category);
            VTBind.BindModel(this, model);

            // The filter's own bound view model goes to SetData, so the route list and the filter
            // control in the right bar work on the same filter state.
            var rightBarModel = VTBind.GetBindModel<RouteFilterViewModel>(_filter);
            model.SetData(rightBarModel);
        }

        public FrameworkElement RightBar => _filter;

        public MainWindowConfig MainWindowConfig => _config;
    }
}
