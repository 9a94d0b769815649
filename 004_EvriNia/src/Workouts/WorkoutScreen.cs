/*
 * Shows a profile image for the workout held in the DataContext. Load runs on Loaded and, after
 * loading, on every DataContext change. It renders a 225×100 bitmap from the workout using the
 * logged-in user's weight and FTP, encodes it as PNG in memory, and converts it to a BitmapImage
 * for ProfileImage. A DataContext that is not a workout clears the image. For premium workouts the
 * image height is set to half the control's actual height.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Caliburn.Micro;
using alroVel;
using alroVel.User;
using alroVel.Workout;
using EvriNia.Helper;

namespace EvriNia.Workouts
{
    /// <summary>
    /// Interaction logic for WorkoutScreen.xaml
    /// </summary>
    public partial class WorkoutScreen : UserControl
    {
        public WorkoutScreen()
        {
            this.InitializeComponent();
            // DataContext changes and Loaded both lead to Load, so the image follows the data
            // context once the control is shown.
            DataContextChanged += WorkoutScreen_DataContextChanged;
            Loaded += new RoutedEventHandler(WorkoutScreen_Loaded);
        }

        public static readonly DependencyProperty ShowIconsProperty =
            DependencyProperty.Register("ShowIcons", typeof(bool), typeof(WorkoutScreen), new PropertyMetadata(true));
        public bool ShowIcons
        {
            get { return (bool)GetValue(ShowIconsProperty); }
            set { SetValue(ShowIconsProperty, value); }
        }
        public static readonly DependencyProperty ShowNameProperty =
            DependencyProperty.Register("ShowName", typeof(bool), typeof(WorkoutScreen), new PropertyMetadata(true));
        public bool ShowName
        {
            get { return (bool)GetValue(ShowNameProperty); }
            set { SetValue(ShowNameProperty, value); }
        }

        public dravivioWorkout ViewModel
        {
            get { return DataContext as dravivioWorkout; }
        }
        void WorkoutScreen_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Before Loaded fires nothing is rendered; the Loaded handler draws the current
            // DataContext then.
            if (!IsLoaded) return;
            Load();
        }

        void WorkoutScreen_Loaded(object sender, RoutedEventArgs e)
        {
            Load();
        }

        private void Load()
        {
            // ViewModel is null for any DataContext that is not a workout, not only for a missing
            // one.
            var workout = ViewModel;
            if (workout == null)
            {
                ProfileImage.Source = null;
                return;
            }

            //create image
            var user = IoC.Get<dravivioApplicationBackend>().LoggedUser;
            // The image depends on the logged-in user's weight and FTP as well as the workout.
            var bmp = dravivioWorkoutImageGenerator.GetImageForWorkout(workout, user.Weight, user.FTP, new System.Drawing.Size(225, 100), true);
            BitmapImage biImg = null;
            using (var imageStream = new System.IO.MemoryStream())
            {
                bmp.Save(imageStream, System.Drawing.Imaging.ImageFormat.Png);
                // The stream is rewound after saving, otherwise reading would start at its end.
                imageStream.Position = 0;

                biImg = UIImageHelper.CreateBitmapImage(imageStream);
            }
            ProfileImage.Source = biImg;

            // ActualHeight is read at load time, so it reflects the control's size at that moment.
            if (workout.Premium)
            {
                ProfileImage.Height = thisUC.ActualHeight / 2;
            }
        }
    }
}
