/*
 * Presents a user zone as a label "Z" followed by its id, together with a background brush. The
 * brush falls back to a gray resource brush when there is no zone or the zone uses the default
 * color. Update can be called repeatedly to switch zones, and a null zone resets the id to 0.
 */
using System.Windows.Media;
using Caliburn.Micro;
using alroVel.User;
using EvriNia.Helper;

namespace EvriNia.Training
{
    public class UserZoneViewModel : PropertyChangedBase
    {
        private int _id;
        private Brush _background;

        public UserZoneViewModel()
        {
            Update(null);
        }

        public UserZoneViewModel(dravivioUserZone zone)
        {
            Update(zone);
        }

        public string Name { get; private set; }

        public Brush Background
        {
            get { return _background; }
            private set
            {
                _background = value;
                NotifyOfPropertyChange(nameof(Background));
            }
        }

        /// <summary>
        /// Name is rebuilt only when the id changes, so 3 gives "Z3". Because _id starts at 0,
        /// setting 0 returns early and leaves Name unset.
        /// </summary>
        private int Id
        {
            get { return _id; }
            set
            {
                if (_id == value)
                    return;

                _id = value;
                Name = "Z" + _id;

                NotifyOfPropertyChange(nameof(Name));
            }
        }

        public void Update(dravivioUserZone zone)
        {
            if (zone == null)
            {
                Id = 0;
                Background = GetDefaultBackground();

                return;
            }

            Id = zone.Id;
            Background = GetBackground(zone.Color);
        }

        private static SolidColorBrush GetBackground(System.Drawing.Color color)
        {
            if (color == dravivioUserZone.DefaultColor)
                return GetDefaultBackground();

            // Copies the System.Drawing ARGB channels, alpha included, into a WPF color.
            return new SolidColorBrush(Color.FromArgb(color.A, color.R, color.G, color.B));
        }

        private static SolidColorBrush GetDefaultBackground()
        {
            return UIHelper.GetResource<SolidColorBrush>("VTGrayBrush");
        }
    }
}
