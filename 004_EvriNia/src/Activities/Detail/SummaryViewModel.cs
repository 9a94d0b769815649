/*
 * Bindable summary of one activity for a Caliburn.Micro view. Subscribe registers with the shared
 * event aggregator and then publishes a RequestContentMessage keyed "summary". The answering
 * SetSummaryMessage arrives in Handle, which copies its values into the properties and converts
 * units, and each setter raises change notification for the view. Unsubscribe should be paired
 * with Subscribe so the aggregator stops delivering messages.
 */
using System;
using Caliburn.Micro;
using alroVel;
using alroVel.User;

namespace EvriNia.Activities.Detail
{
    public class SummaryViewModel : ViewAware, IHandle<SetSummaryMessage>
    {
        #region Private fields
        private string _date;
        private string _time;
        private TimeSpan _duration;
        private float _distance;
        private float _work;

        private int _avgPower;
        private int _avgCadence;
        private float _avgSpeed;
        private int _avgHeartRate;

        private object _viewExtension;
        #endregion

        #region Private properties

        /// <summary>
        /// Resolved from IoC in the constructor, so the container must be set up before this view
        /// model is created.
        /// </summary>
        private readonly IEventAggregator messenger;

        #endregion

        #region Public properties
        public string Date
        {
            get { return _date; }
            set
            {
                _date = value;
                NotifyOfPropertyChange(() => Date);
            }
        }
        public string Time
        {
            get { return _time; }
            set
            {
                _time = value;
                NotifyOfPropertyChange(() => Time);
            }
        }
        public TimeSpan Duration
        {
            get { return _duration; }
            set
            {
                _duration = value;
                NotifyOfPropertyChange(() => Duration);
            }
        }
        public float Distance
        {
            get { return _distance; }
            set
            {
                _distance = value;
                NotifyOfPropertyChange(() => Distance);
            }
        }
        public float Work
        {
            get { return _work; }
            set
            {
                _work = value;
                NotifyOfPropertyChange(() => Work);
            }
        }

        public int AveragePower
        {
            get { return _avgPower; }
            set
            {
                _avgPower = value;
                NotifyOfPropertyChange(() => AveragePower);
            }
        }
        public int AverageCadence
        {
            get { return _avgCadence; }
            set
            {
                _avgCadence = value;
                NotifyOfPropertyChange(() => AverageCadence);
            }
        }
        public float AverageSpeed
        {
            get { return _avgSpeed; }
            set
            {
                _avgSpeed = value;
                NotifyOfPropertyChange(() => AverageSpeed);
            }
        }
        public int AverageHeartRate
        {
            get { return _avgHeartRate; }
            set
            {
                _avgHeartRate = value;
                NotifyOfPropertyChange(() => AverageHeartRate);
            }
        }

        /// <summary>
        /// The setter compares with != on object, which is reference equality, so only a different
        /// instance raises a notification; the other setters notify even when the value is
        /// unchanged.
        /// </summary>
        public object ViewExtension
        {
            get { return _viewExtension; }
            set
            {
                if (this._viewExtension != value)
                {
                    this._viewExtension = value;
                    NotifyOfPropertyChange(() => ViewExtension);
                }
            }
        }

        /// <summary>
        /// Read once at construction from the backend's LoggedUser and not reassigned afterwards.
        /// </summary>
        public dravivioUser User { get; private set; }

        #endregion


        public SummaryViewModel()
        {
            User = IoC.Get<dravivioApplicationBackend>().LoggedUser;
            messenger = IoC.Get<IEventAggregator>();
        }

        /// <summary>
        /// Subscribing before publishing the request lets a reply to it reach Handle; reversing the
        /// order could lose the reply.
        /// </summary>
        public void Subscribe()
        {
            messenger.Subscribe(this);
            messenger.PublishOnUIThread(new RequestContentMessage("summary"));
        }

        public void Unsubscribe()
        {
            messenger.Unsubscribe(this);
        }

        #region IHandle Members

        public void Handle(SetSummaryMessage message)
        {
            Date = message.Date;
            Time = message.Time;
            Duration = message.Duration;
            // Example: 12345 m becomes 12.345 km.
            Distance = message.Distance / 1000f; // [m] => [km]
            Work = message.Work;

            // If the message carries fractional averages, these casts truncate toward zero, so
            // 245.9 shows as 245.
            AveragePower = (int)message.AveragePower;
            AverageCadence = (int)message.AverageCadence;
            // Example: 10 m/s becomes 36 km/h.
            AverageSpeed = message.AverageSpeed*3.6f; // [m/s] => [km/h]
            AverageHeartRate = (int)message.AverageHeartRate;

            ViewExtension = message.ViewExtension;
        }

        #endregion
    }
}
