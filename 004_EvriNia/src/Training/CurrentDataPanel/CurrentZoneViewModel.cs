using Caliburn.Micro;
using alroVel.User;

namespace EvriNia.Training.CurrentDataPanel
{
    /// <summary>
    /// The rider's zone the current value is in (none when the rider has no zones).
    /// </summary>
    public class CurrentZoneViewModel : PropertyChangedBase
    {
        private dravivioUserZone _zone;

        public int Number
        {
            // Without a zone the number reads as 0.
            get { return _zone == null ? 0 : _zone.Id; }
        }

        public void Update(dravivioUserZone zone)
        {
            // The same zone again raises no change, so a new sample per reading stays quiet until
            // the zone differs.
            if (_zone == zone)
                return;
            _zone = zone;
            NotifyOfPropertyChange(nameof(Number));
        }
    }
}
