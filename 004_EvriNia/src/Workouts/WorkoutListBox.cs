/*
 * Lists workouts and manages a popup detail view for them. A single click on an item button
 * toggles that workout's detail, and a double click closes any detail and navigates to pretraining
 * for the workout. Detail views are added as children of gPanel. Because OpenDetail first closes
 * every existing one, at most one is open after each call. The popup is anchored at the bottom
 * centre of the clicked button, converted to list and then gPanel coordinates.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Caliburn.Micro;
using alroVel.Workout;
using EvriNia.Controls;
using EvriNia.Main;

namespace EvriNia.Workouts
{
    /// <summary>
    /// Interaction logic for WorkoutListBox.xaml
    /// </summary>
    public partial class WorkoutListBox : TableListBoxBase
    {
        public WorkoutListBox()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Defaults to an empty string.
        /// </summary>
        public static readonly DependencyProperty EmptyListMessageProperty =
            DependencyProperty.Register("EmptyListMessage", typeof(string), typeof(WorkoutListBox), new PropertyMetadata(""));
        public string EmptyListMessage
        {
            get { return (string)GetValue(EmptyListMessageProperty); }
            set { SetValue(EmptyListMessageProperty, value); }
        }

        /// <summary>
        /// Clicks on buttons whose DataContext is not a workout are ignored.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var button = (Button)sender;

            var workout = button.DataContext as dravivioWorkout;
            if (workout != null)
            {
                // Bottom centre of the button in list coordinates. For example, a 100×40 button
                // gives (50, 40) before translation.
                var position = button.TranslatePoint(new Point(button.ActualWidth / 2, button.ActualHeight), this);

                // A second click on the same workout closes its detail instead of reopening it.
                if (IsDetailOpened(workout))
                {
                    CloseDetail();
                }
                else
                {
                    OpenDetail(position, workout);
                }

            }
        }

        private void Button_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var button = (Button)sender;
            var workout = button.DataContext as dravivioWorkout;
            if (workout != null)
            {
                // The detail is closed before navigating so no popup remains on the list.
                CloseDetail();
                IoC.Get<IEventAggregator>().PublishOnUIThread(new MainNavigateMessage(new PretrainingView(workout)));
            }
        }

        /// <summary>
        /// Is Workout detail opened ?
        /// </summary>
        /// <param name="workout"></param>
        /// <returns></returns>
        public bool IsDetailOpened(dravivioWorkout workout)
        {
            return gPanel.Children.OfType<WorkoutDetailView>().Any(c => c.Workout == workout);
        }

        public void OpenDetail(Point position, dravivioWorkout workout)
        {
            CloseDetail();
            // The incoming point is in list coordinates and must be mapped to gPanel, where the
            // detail view is placed.
            position = this.TranslatePoint(position, gPanel);
            gPanel.Children.Add(new WorkoutDetailView(workout, position, AsTable));
        }

        public override void CloseDetail()
        {
            // Runs backwards so RemoveAt does not shift the indices still to be visited.
            for (var i = gPanel.Children.Count - 1; i >= 0; i--)
            {
                if (gPanel.Children[i] is WorkoutDetailView)
                {
                    gPanel.Children.RemoveAt(i);
                }
            }
        }
    }
}
