/*
 * Exposes the selected gear of a gear list as a one-based number for binding. It raises a change
 * for that number when a new list is set and whenever the list fires SelectedGearChanged.
 */
using Caliburn.Micro;
using alroVel;
using alroVel.User.Bike;

namespace EvriNia.Training.CurrentDataPanel
{
    /// <summary>
    /// The bike's selected gear, shown where the trainer shifts virtual gears.
    /// </summary>
    public class CurrentGearsViewModel : PropertyChangedBase
    {
        private dravivioGearList _gears;
        private bool _visible;

        public bool Visible
        {
            get { return _visible; }
            set
            {
                _visible = value;
                NotifyOfPropertyChange();
            }
        }

        public int SelectedGearNumber
        {
            // The gear index is zero-based, so index 0 shows as gear 1; 0 means no list is set.
            get { return _gears == null ? 0 : _gears.SelectedGearIndex + 1; }
        }

        public void SetData(dravivioGearList gears)
        {
            // Unsubscribing the old list stops it from raising changes for a list that is no
            // longer shown.
            if (_gears != null)
                _gears.SelectedGearChanged -= Gears_SelectedGearChanged;
            _gears = gears;
            if (_gears != null)
                _gears.SelectedGearChanged += Gears_SelectedGearChanged;
            NotifyOfPropertyChange(nameof(SelectedGearNumber));
        }

        private void Gears_SelectedGearChanged(dravivioGear gear)
        {
            NotifyOfPropertyChange(nameof(SelectedGearNumber));
        }
    }
}
