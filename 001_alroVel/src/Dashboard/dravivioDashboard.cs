/*
 * Holds the user's dashboard content: promos, challenge infos, career tasks and the unique ids of
 * its notifications. It is a synchronizable object that raises a property change whenever one of
 * these lists is replaced. Owner and NotificationList come only from the two-argument constructor
 * and are excluded from XML and from synchronization marks. Copies built by the parameterless
 * constructor therefore lack them and are merged into the owned instance with Update.
 * Synchronization runs every two hours through a dravivioDashboardSynchronizer created on demand.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using alroVel.Synchronization;
using alroVel.Notification;
using alroVel.Challenge;
using alroVel.User;

namespace alroVel.Dashboard
{
    public class dravivioDashboard : dravivioSynchronizationObject
    {
        #region public

        /// <summary>
        /// 2 * 60 * 60 = 7200, which SynchronizationPeriod turns into TimeSpan.FromSeconds(7200).
        /// </summary>
        const int SYNC_PERIOD = 2 * 60 * 60; // 2 hours in seconds
        public dravivioDashboard(dravivioUser owner, dravivioNotificationList notificationList)
        {
            Owner = owner;
            NotificationList = notificationList;
        }
        /// <summary>
        /// Used by ParseResult in the dashboard API operation; Owner and NotificationList stay null
        /// on such an instance.
        /// </summary>
        public dravivioDashboard() { }

        [XmlIgnore]
        [dravivioSynchronizationMark(false)]
        public dravivioUser Owner { get; private set; }

        [XmlIgnore]
        [dravivioSynchronizationMark(false)]
        public dravivioNotificationList NotificationList { get; private set; }

        private List<dravivioDashboardPromo> _promos = new List<dravivioDashboardPromo>(0);
        public List<dravivioDashboardPromo> Promos
        {
            get => _promos;
            // Each of the four list setters rejects null with ArgumentNullException, so a list can
            // be emptied through its setter but not set to null.
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(Promos));

                _promos = value;
                OnPropertyChanged(nameof(Promos));
            }
        }

        private List<dravivioChallengeInfo> _challengeInfos = new List<dravivioChallengeInfo>(0);
        public List<dravivioChallengeInfo> ChallengeInfos {
            get => _challengeInfos;
            set {
                if (value == null)
                    throw new ArgumentNullException(nameof(ChallengeInfos));

                _challengeInfos = value;
                OnPropertyChanged(nameof(ChallengeInfos));
            }
        }

        private List<dravivioNotificationUniqueId> _notificationIds = new List<dravivioNotificationUniqueId>(0);
        public List<dravivioNotificationUniqueId> NotificationIds
        {
            get => _notificationIds;
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(NotificationIds));

                _notificationIds = value;
                OnPropertyChanged(nameof(NotificationIds));
            }
        }

        private List<dravivioUserCareerTask> _careerTasks = new List<dravivioUserCareerTask>(0);
        public List<dravivioUserCareerTask> CareerTasks
        {
            get => _careerTasks;
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(CareerTasks));

                _careerTasks = value;
                OnPropertyChanged(nameof(CareerTasks));
            }
        }

        #endregion //public

        /// <summary>
        /// Copies the other dashboard's values into this one through UpdateFromObject, so the
        /// instance that managers and storage already hold stays the one in use.
        /// </summary>
        public void Update(dravivioDashboard d)
        {
            this.UpdateFromObject(d);
        }

        [XmlIgnore]
        public override TimeSpan SynchronizationPeriod => TimeSpan.FromSeconds(SYNC_PERIOD);

        /// <summary>
        /// The synchronizer keeps this dashboard and calls its Update and
        /// SaveWithoutSynchronization when a download finishes.
        /// </summary>
        protected override void CreateSynchronizer()
        {
            _synchronizer = new dravivioDashboardSynchronizer(this);
        }
    }
}
