using System.Windows.Controls;

namespace EvriNia.Workouts
{

    /// <summary>
    /// Interaction logic for WorkoutFilterView.xaml
    /// </summary>
    public partial class WorkoutFilterView : UserControl
    {

        /// <summary>
        /// CategoryWorkoutsView reads this view's bound WorkoutFilterViewModel.
        /// </summary>
        public WorkoutFilterView()
        {
            InitializeComponent();
        }
    }
}
