/*
 * Builds the category workout list screen. It sets a main-window config without a horizontal
 * scroll bar and creates the workout filter as its right bar. It then binds a
 * CategoryWorkoutsViewModel for the category and hands it the right bar's filter model, so that
 * category-specific filter defaults are applied.
 */
using System.Windows;

namespace EvriNia.Workouts
{
    using Controls;
    using alroVel.Category;
    using alroVel.Workout;
    using Main;

    /// <summary>
    /// Interaction logic for CategoryWorkoutsView.xaml
    /// </summary>
    public partial class CategoryWorkoutsView : IHasRightBar, IHasMainWindowConfig
    {
        private MainWindowConfig _config;

        private FrameworkElement _rightBar;

        public CategoryWorkoutsView(dravivioCategory category)
        {
            _config = new MainWindowConfig
            {
                ScrollBarConfig = new ScrollBarConfig {HorizontalScrollBar = false}
            };
            _rightBar = new WorkoutFilterView();

            InitializeComponent();
            var m = new CategoryWorkoutsViewModel(category);
            this.BindModel(m);

            // Reads the filter model bound to the right bar created above.
            var filterModel = _rightBar.GetBindModel<WorkoutFilterViewModel>();

            m.SetData(filterModel);
        }

        public MainWindowConfig MainWindowConfig
        {
            get { return _config; }
        }


        public FrameworkElement RightBar
        {
            get { return _rightBar; }
        }
    }
}
