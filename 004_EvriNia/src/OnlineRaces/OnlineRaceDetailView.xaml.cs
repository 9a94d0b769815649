/*
 * Code-behind for a race detail popup. The two-argument constructor creates an
 * OnlineRaceDetailViewModel for the race, binds it, and places the control from a pointer point: Y
 * becomes the top margin, and the Pointer element is centred horizontally on X. The close button
 * closes the view, and Return in the password box calls the model's RegisterOrEnter.
 */
using System.Windows;
using System.Windows.Input;
using EvriNia.Controls;
using alroVel.OnlineRace;

namespace EvriNia.OnlineRaces
{
    /// <summary>
    /// Interaction logic for OnlineRaceDetailView
    /// </summary>
    public partial class OnlineRaceDetailView : DetailViewBase
    {
        public OnlineRaceDetailView()
        {
            InitializeComponent();
        }

        public OnlineRaceDetailView(dravivioOnlineRace race, Point pointerPosition)
            : this()
        {
            this.Model = new OnlineRaceDetailViewModel(race);
            VTBind.BindModel(this, this.Model);

            Thickness t;

            // set Y offset
            t = this.Margin;
            t.Top = pointerPosition.Y;
            this.Margin = t;

            // set X offset, move pointer to right position
            t = this.Pointer.Margin;
            // Subtracting half the width centres the pointer on X. For example, X 300 with a
            // pointer width of 20 gives a left margin of 290.
            t.Left = pointerPosition.X - (this.Pointer.Width / 2.0);
            this.Pointer.Margin = t;
        }

        private OnlineRaceDetailViewModel Model
        {
            get;
            set;
        }

        public dravivioOnlineRace Race
        {
            get
            {
                // Reads DataContext, not Model, and returns null when the context is not an
                // OnlineRaceDetailViewModel.
                var modelRace = this.DataContext as OnlineRaceDetailViewModel;
                return modelRace == null ? null : modelRace.Race;
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void PasswordBox_KeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key == Key.Return) || (e.Key == Key.Return))
            {
                // Marking the key handled stops the key event routing further once registration is
                // triggered.
                e.Handled = true;
                this.Model.RegisterOrEnter();
            }
        }
    }
}
