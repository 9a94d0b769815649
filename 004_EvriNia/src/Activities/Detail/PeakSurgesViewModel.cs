/*
 * Holds seven power peak values and four surge counts for a view to bind to. Subscribe registers
 * with the event aggregator and then publishes a "peak" content request. The SetPeakSurgesMessage
 * handler reads the activity's statistic lists and copies their first entries into the eleven
 * properties, and each setter raises a change notification. Unsubscribe detaches the instance
 * again, so callers pair the two calls.
 */
using alroVel;
using System;
using System.Linq;
using Caliburn.Micro;
using EvriNia.Properties;

namespace EvriNia.Activities.Detail
{
    public class PeakSurgesViewModel : ViewAware, IHandle<SetPeakSurgesMessage>
    {
        /// <summary>
        /// Every peak and surge setter notifies even when the value is unchanged, and the string
        /// passed must match the property name or the binding will not refresh.
        /// </summary>
        private double _peak1;
        public double Peak1
        {
            get { return _peak1; }
            set
            {
                _peak1 = value;
                this.NotifyOfPropertyChange("Peak1");
            }
        }

        private double _peak2;
        public double Peak2
        {
            get { return _peak2; }
            set
            {
                _peak2 = value;
                this.NotifyOfPropertyChange("Peak2");
            }
        }

        private double _peak3;
        public double Peak3
        {
            get { return _peak3; }
            set
            {
                _peak3 = value;
                this.NotifyOfPropertyChange("Peak3");
            }
        }

        private double _peak4;
        public double Peak4
        {
            get { return _peak4; }
            set
            {
                _peak4 = value;
                this.NotifyOfPropertyChange("Peak4");
            }
        }

        private double _peak5;
        public double Peak5
        {
            get { return _peak5; }
            set
            {
                _peak5 = value;
                this.NotifyOfPropertyChange("Peak5");
            }
        }

        private double _peak6;
        public double Peak6
        {
            get { return _peak6; }
            set
            {
                _peak6 = value;
                this.NotifyOfPropertyChange("Peak6");
            }
        }

        private double _peak7;
        public double Peak7
        {
            get { return _peak7; }
            set
            {
                _peak7 = value;
                this.NotifyOfPropertyChange("Peak7");
            }
        }

        private double _surge1;
        public double Surge1
        {
            get { return _surge1; }
            set
            {
                _surge1 = value;
                this.NotifyOfPropertyChange("Surge1");
            }
        }

        private double _surge2;
        public double Surge2
        {
            get { return _surge2; }
            set
            {
                _surge2 = value;
                this.NotifyOfPropertyChange("Surge2");
            }
        }

        private double _surge3;
        public double Surge3
        {
            get { return _surge3; }
            set
            {
                _surge3 = value;
                this.NotifyOfPropertyChange("Surge3");
            }
        }

        private double _surge4;
        public double Surge4
        {
            get { return _surge4; }
            set
            {
                _surge4 = value;
                this.NotifyOfPropertyChange("Surge4");
            }
        }

        /// <summary>
        /// Resolved from the IoC container in the constructor, so the container must be configured
        /// before this view model is created.
        /// </summary>
        private readonly IEventAggregator messenger;

        public PeakSurgesViewModel()
        {
            messenger = IoC.Get<IEventAggregator>();
        }

        /// <summary>
        /// Registration comes before the request so that a SetPeakSurgesMessage published in reply
        /// can reach this instance.
        /// </summary>
        public void Subscribe()
        {
            messenger.Subscribe(this);
            messenger.PublishOnUIThread(new RequestContentMessage("peak"));
        }

        public void Unsubscribe()
        {
            messenger.Unsubscribe(this);
        }

        public void Handle(SetPeakSurgesMessage message)
        {
            var activity = message.Activity;

            var peaks = activity.Statistic.PowerPeaks;
            var surges = activity.Statistic.PowerSurges;

            // Missing indices fall back to 0: ElementAtOrDefault gives null past the end, and ?.
            // with ?? turns that into 0. With five peaks, for example, GetPeak(5) and GetPeak(6)
            // both yield 0.
            Func<int, double> GetPeak = (i) => peaks.ElementAtOrDefault(i)?.PeakValue ?? 0;
            Func<int, double> GetSurge = (i) => surges.ElementAtOrDefault(i)?.SurgesCount ?? 0;

            // A short list is only logged, and the handler goes on to fill the gaps with zeros;
            // entries beyond seven peaks or four surges are ignored.
            if (peaks.Count < 7 || surges.Count < 4)
            {
                dravivioLogger.GetLogger(this).Error($"Activity has wrong number of peaks or surges, id: {activity.Id}, #peaks: {peaks.Count}, #surges: {surges.Count}");
            }

            // Index 0 maps to Peak1 and so on, so the list order decides which value lands in
            // which slot.
            this.Peak1 = GetPeak(0);
            this.Peak2 = GetPeak(1);
            this.Peak3 = GetPeak(2);
            this.Peak4 = GetPeak(3);
            this.Peak5 = GetPeak(4);
            this.Peak6 = GetPeak(5);
            this.Peak7 = GetPeak(6);
            this.Surge1 = GetSurge(0);
            this.Surge2 = GetSurge(1);
            this.Surge3 = GetSurge(2);
            this.Surge4 = GetSurge(3);
        }
    }
}
