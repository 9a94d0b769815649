/*
 * Code-behind for the workout detail panel. The second constructor binds a new
 * WorkoutDetailViewModel set up by SetWorkout and positions the pointer. When a non-floating view
 * model becomes the DataContext, the panel drops its content effect and takes the window
 * background brush.
 */
using alroVel.Workout;
using log4net;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using EvriNia.Controls;
using EvriNia.Helper;
using EvriNia.Main;
using alroVel;

namespace EvriNia.Workouts
{
    /// <summary>
    /// Interaction logic for WorkoutDetailView.xaml
    /// </summary>
    public partial class WorkoutDetailView : DetailViewBase
    {
        public dravivioWorkout Workout;

        public WorkoutDetailView()
        {
            InitializeComponent();

            DataContextChanged += OnDataContextChanged;
        }

        public WorkoutDetailView(dravivioWorkout workout, Point pointerPosition, bool showDetailImage)
            : this()
        {
            this.BindModel(new WorkoutDetailViewModel().SetWorkout(workout, showDetailImage));
            SetPointer(pointer, pointerPosition);
        }

        WorkoutDetailViewModel ViewModel
        {
            get { return this.DataContext as WorkoutDetailViewModel; }
        }

        /// <summary>
        /// This runs on every DataContext change, so a null or foreign context is ignored, and
        /// floating view models keep the effect defined in XAML.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var vm = ViewModel;
            if (vm == null)
                return;
            if (!vm.IsFloating)
            {
                contentGrid.Effect = null;
                contentGrid.Background = UIHelper.GetResource<Brush>("WindowBackgroundBrush");
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
