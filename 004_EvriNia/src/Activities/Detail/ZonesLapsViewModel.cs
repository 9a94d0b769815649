/*
 * Builds the heart-rate zone, power zone and lap lists for an activity's detail view. Subscribe
 * registers with the event aggregator and publishes a RequestContentMessage keyed "zones". Handle
 * takes the answering SetZonesLapsMessage and pairs each zone statistic with the logged user's
 * zones through CreateZoneValues. It also wraps each lap in a LapViewModel. Unsubscribe ends
 * delivery.
 */
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using alroVel;
using alroVel.Activity;
using alroVel.Activity.Statistic;
using alroVel.User;
using EvriNia.Training;

namespace EvriNia.Activities.Detail
{
    public class ZonesLapsViewModel : ViewAware,
        IHandle<SetZonesLapsMessage>
    {
        #region Private fields
        public dravivioUser _user;
        private List<StatisticsZoneItem> _hrZoneValues;
        private List<StatisticsZoneItem> _pwrZoneValues;
        private List<LapViewModel> _laps;

        #endregion

        #region Private properties

        private readonly IEventAggregator _messenger;

        #endregion

        #region Public properties

        public List<StatisticsZoneItem> HeartRateZoneValues
        {
            get { return _hrZoneValues; }
            set
            {
                _hrZoneValues = value;
                NotifyOfPropertyChange("HeartRateZoneValues");
            }
        }
        public List<StatisticsZoneItem> PowerZoneValues
        {
            get { return _pwrZoneValues; }
            set
            {
                _pwrZoneValues = value;
                NotifyOfPropertyChange("PowerZoneValues");
            }
        }
        public List<LapViewModel> Laps
        {
            get { return _laps; }
            set
            {
                _laps = value;
                NotifyOfPropertyChange("Laps");
            }
        }

        #endregion


        public ZonesLapsViewModel()
        {
            _messenger = IoC.Get<IEventAggregator>();
            // The user is read once here, so Handle later works with the user object that was
            // logged in at construction.
            _user = IoC.Get<dravivioUsersManager>().LoggedUser;
        }

        public void Subscribe()
        {
            _messenger.Subscribe(this);
            _messenger.PublishOnUIThread(new RequestContentMessage("zones"));
        }

        public void Unsubscribe()
        {
            _messenger.Unsubscribe(this);
        }

        #region IHandle Members

        public void Handle(SetZonesLapsMessage message)
        {
            // Only the first message that fills a zone list is applied. If both statistics were
            // null, the lists stay null and a later message is still processed.
            if (_hrZoneValues != null || _pwrZoneValues != null)
                return;

            HeartRateZoneValues = CreateZoneValues(message.HeartRateZoneStatistic, _user.GetHeartRateZones().Zones);
            PowerZoneValues = CreateZoneValues(message.PowerZoneStatistic, _user.GetPowerZones().Zones);

            var lapsArray = message.Laps;
            var laps = new List<LapViewModel>(lapsArray.Length);

            for (int i = 0; i < lapsArray.Length; i++)
                laps.Add(LapViewModel.CreateBasic(i+1, lapsArray[i]));

            Laps = laps;
        }

        #endregion

        /// <summary>
        /// Creates list of zone values for specific zone statistic item and user zone list.
        /// </summary>
        private List<StatisticsZoneItem> CreateZoneValues(dravivioActivityZoneStatistic activityStats, IList<dravivioUserZone> userZones)
        {
            if (activityStats == null)
                return null;

            var timeInZone = activityStats.TimeInZones;
            var timeInZoneLength = timeInZone.Length;
            var zoneStatisticSum = (float)timeInZone.Sum();

            // An all-zero total becomes 1 so every share is 0 instead of NaN from dividing zero by
            // zero.
            if (zoneStatisticSum == 0)
                zoneStatisticSum = 1;

            var zoneValues = new List<StatisticsZoneItem>(timeInZoneLength);

            for (int a = 0; a < timeInZoneLength; a++)
            {
                // Statistics and user zones are matched by index; when the user has fewer zones, a
                // new dravivioUserZone built from a + 1 and 0 stands in.
                var userZoneItem = userZones.ElementAtOrDefault(a) ?? new dravivioUserZone(a + 1, 0);
                // Example: times 60, 180 and 60 sum to 300, giving shares 0.2, 0.6 and 0.2.
                var zoneItem = new StatisticsZoneItem(userZoneItem, timeInZone[a], timeInZone[a] / zoneStatisticSum);
                zoneValues.Add(zoneItem);
            }

            return zoneValues;
        }
    }
}
