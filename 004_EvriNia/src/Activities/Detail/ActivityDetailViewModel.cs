/*
 * Drives a tabbed detail screen for one activity. GetTabContent creates an empty view for each tab
 * key. Handle maps a RequestContentMessage name to a message built from the held activity and
 * publishes it on the UI thread. Whether the rating tab is enabled is fixed at construction from a
 * user setting and the activity's route id, and TabControlLoaded then picks the starting tab or
 * reorders the tabs. GoBackAction refuses targets whose content is backed by a pretraining view
 * model.
 */
using System.Windows;
using alroVel;
using alroVel.Activity;
using Caliburn.Micro;
using MahApps.Metro.Controls;
using EvriNia.Controls;
using EvriNia.Helper;
using EvriNia.Main;
using EvriNia.Properties;
using EvriNia.Training;

namespace EvriNia.Activities.Detail
{
    public class ActivityDetailViewModel : TabControlViewModel, ICanGoBack, IHandle<RequestContentMessage>
    {
        /// <summary>
        /// These keys select a view in GetTabContent and a data message in Handle, so a key added
        /// to one switch needs a matching case in the other.
        /// </summary>
        public const string RATING = "rating";
        public const string SUMMARY = "summary";
        public const string POWER_WORK = "power";
        public const string PEAK_SURGES = "peak";
        public const string GRAPH = "graph";
        public const string ZONES_LAPS = "zones";

        private readonly dravivioActivity _activity;
        private bool _ratinEnabled;
        private bool _fromRouteTraining;
        private GoBackAction _goBackAction;

        public ActivityDetailViewModel(dravivioActivity activity, bool fromRouteTraining = false)
        {
            Preconditions.CheckArgumentNotNull(activity, "activity");
            _activity = activity;
            // Rating needs both the setting left off and a route. An activity with VirtualRouteId
            // 0 never enables it, whatever the setting says.
            RatingEnabled = Properties.Settings.Default.DoNotShowRouteRating == false && activity.VirtualRouteId != 0;
            FromRouteTraining = fromRouteTraining;
        }

        public dravivioActivity Activity { get { return _activity; } }

        public bool RatingEnabled
        {
            get { return _ratinEnabled; }
            set
            {
                _ratinEnabled = value;
                NotifyOfPropertyChange("RatingEnabled");
            }
        }

        public bool FromRouteTraining
        {
            get { return _fromRouteTraining; }
            set
            {
                _fromRouteTraining = value;
                NotifyOfPropertyChange("FromRouteTraining");
            }
        }

        public GoBackAction GoBackAction
        {
            get { return _goBackAction; }
            set
            {
                // A target whose content is a pretraining screen is stored as null, so GoBack then
                // does nothing instead of returning there.
                if (value != null && IsPretraining(value.GoBackContent))
                {
                    value = null;
                }

                _goBackAction = value;
            }
        }

        public void Handle(RequestContentMessage message)
        {
            // Names outside the six keys match no case, and nothing is published for them.
            switch (message.Name)
            {
                case RATING:
                    _messenger.PublishOnUIThread(new SetRateRouteMessage(_activity.VirtualRouteId, SwitchTab));
                    break;
                case SUMMARY:
                    _messenger.PublishOnUIThread(CreateActivitySummary());
                    break;
                case POWER_WORK:
                    _messenger.PublishOnUIThread(CreateActivityPowerWork());
                    break;
                case PEAK_SURGES:
                    _messenger.PublishOnUIThread(CreatePeakSurges());
                    break;
                case GRAPH:
                    _messenger.PublishOnUIThread(new SetActivityMessage(_activity));
                    break;
                case ZONES_LAPS:
                    _messenger.PublishOnUIThread(CreateZonesLaps());
                    break;
            }
        }

        protected override object GetTabContent(string tabName)
        {
            switch (tabName)
            {
                case RATING:
                    return new RateRouteView();
                case SUMMARY:
                    return new SummaryView();
                case POWER_WORK:
                    return new PowerWorkView();
                case PEAK_SURGES:
                    return new PeakSurgesView();
                case GRAPH:
                    return new GraphPageView();
                case ZONES_LAPS:
                    return new ZonesLapsView();
                default:
                    // Unknown tab names are logged, and null is returned as the tab content.
                    dravivioLogger.GetLogger(this).Error("Unknown tabName=" + tabName);
                    return null;
            }
        }

        private SetSummaryMessage CreateActivitySummary()
        {
            // The extra summary panel is chosen by checking the FTP result first and NetRaceID
            // second, so the race wins when both are present. For example, an activity with an
            // FTPResult and NetRaceID 5 gets an OnlineRaceResultViewModel. With neither, values
            // stays null.
            object values = null;
            if (_activity.FTPResult != null) {
                values = new FtpTestResultViewModel(_activity.FTPResult);
            }
            if (_activity.NetRaceID > 0) {
                values = new OnlineRaceResultViewModel(_activity.NetRaceID);
            }
            var startTime = _activity.StartTime;
            // Date and time are formatted with the current culture's short patterns, and Work is
            // narrowed to float for this message only.
            return new SetSummaryMessage(startTime.Date.ToShortDateString(),
                startTime.ToShortTimeString(),
                _activity.DurationPrecise,
                _activity.Distance,
                (float)_activity.Statistic.Work,
                _activity.GetAverageValue(dravivioAttribute.Power),
                _activity.GetAverageValue(dravivioAttribute.Cadence),
                _activity.GetAverageValue(dravivioAttribute.Speed),
                _activity.GetAverageValue(dravivioAttribute.HeartRate),
                values);
        }

        private SetPowerWorkMessage CreateActivityPowerWork()
        {
            return new SetPowerWorkMessage(
                _activity.GetAverageValue(dravivioAttribute.Power),
                _activity.GetMaxValue(dravivioAttribute.Power),
                _activity.Statistic.NormalizedPower,
                _activity.Statistic.UserWeight,
                _activity.Statistic.ZeroWatsTime,
                _activity.Statistic.ZeroWatsPercent,
                _activity.Statistic.Work,
                _activity.Statistic.IF,
                _activity.Statistic.TSS);
        }

        private SetZonesLapsMessage CreateZonesLaps()
        {
            // Laps is handed over as an array copy, so the message does not share the activity's
            // lap collection.
            return new SetZonesLapsMessage(_activity.Statistic.HeartRateZonesStatistic, _activity.Statistic.PowerZonesStatistic, _activity.Laps.ToArray());
        }

        private SetPeakSurgesMessage CreatePeakSurges()
        {
            return new SetPeakSurgesMessage(_activity);
        }

        public void TabControlLoaded(MetroAnimatedTabControl tabControl)
        {
            // With rating disabled, the second tab is selected. When coming from route training,
            // the order and selection stay as they are.
            if (RatingEnabled == false)
            {
                tabControl.SelectedIndex = 1;
            }
            else if (FromRouteTraining)
            {
                return;
            }
            else
            {
                // Otherwise the first tab item is moved to the end. For example, [A, B, C] becomes
                // [B, C, A].
                object first = tabControl.Items[0];
                tabControl.Items.RemoveAt(0);
                tabControl.Items.Add(first);
            }
        }

        public void GoBack()
        {
            GoBackAction?.GoBack();
        }

        private static bool IsPretraining(object content)
        {
            if (content == null)
            {
                return false;
            }
            // Only a FrameworkElement whose DataContext is a PretrainingViewModelBase counts. Any
            // other content type gives false.
            var dataContext = (content as FrameworkElement)?.DataContext;
            return dataContext != null && dataContext is PretrainingViewModelBase;
        }
    }
}
