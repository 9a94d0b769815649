/*
 * Builds the pretraining screen for one workout. It binds a PretrainingViewModel, supplies
 * PretrainingRightBarView as the right bar, and exposes a main-window config with the horizontal
 * scroll bar turned off.
 */
using alroVel.Workout;
using System.Windows;
using EvriNia.Main;

namespace EvriNia.Workouts
{
    using Controls;

    /// <summary>
    /// Interaction logic for PretrainingView.xaml
    /// </summary>
    public partial class PretrainingView : IHasRightBar, IHasMainWindowConfig
    {
        private readonly MainWindowConfig _config;

        private FrameworkElement _rightBar;

        public PretrainingView(dravivioWorkout workout)
        {
            InitializeComponent();

            this.BindModel(new PretrainingViewModel(workout));

            
            _rightBar = new PretrainingRightBarView();
            _config = new MainWindowConfig();
            // Sets the flag on the config's existing ScrollBarConfig, so this relies on
            // MainWindowConfig creating one itself.
            _config.ScrollBarConfig.HorizontalScrollBar = false;
          
        }

        public FrameworkElement RightBar
        {
            get { return _rightBar; }
        }

        public MainWindowConfig MainWindowConfig
        {
            get { return _config; }
        }
    }
}
