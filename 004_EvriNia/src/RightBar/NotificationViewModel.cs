/*
 * Wraps one notification for display in the notification list and exposes its title, relative age,
 * read state, icon and colours. A click is turned into navigation that depends on the notification
 * type. The age text is measured against a time supplied through WithNow rather than the clock, so
 * the owner can stamp a whole list with one instant. Changes raised by the wrapped notification
 * are forwarded under the same property name, which is why the wrapper's properties mirror the
 * notification's names. Read is the entry point for a click: it marks the item read locally, then
 * hands off to one private Show method or to ReadOther.
 */
using System;
using System.Windows.Media;
using Caliburn.Micro;
using alroVel.Notification;
using alroVel.User;
using EvriNia.Challenges;
using EvriNia.Controls;
using EvriNia.Helper;
using EvriNia.Main;
using EvriNia.OnlineRaces;
using EvriNia.Routes.PreTraining;
using EvriNia.User;
using EvriNia.Workouts;

namespace EvriNia.RightBar
{
    public class NotificationViewModel : PropertyChangedBase
    {
        /// <summary>
        /// Subscribed to in the constructor, so the notification's event holds a delegate to this
        /// view model for as long as that subscription stays.
        /// </summary>
        private dravivioNotification _notification;
        /// <summary>
        /// Reference time for Created; it stays default(DateTime) until WithNow is called.
        /// </summary>
        private DateTime _now;

        /// <summary>
        /// The route and workout starters are kept in fields after Start, while the challenge and
        /// online race starters are only locals, so only these two stay referenced by this view
        /// model.
        /// </summary>
        private PretrainingRouteStarter _routeStarter;
        private PretrainingWorkoutStarter _workoutStarter;

        private readonly dravivioUser _user;
        private readonly IEventAggregator _messenger;

        /// <summary>
        /// The user supplies the name for the friends-management URL, and the messenger carries
        /// navigation messages for the main view.
        /// </summary>
        public NotificationViewModel(dravivioNotification notification, dravivioUser user, IEventAggregator messenger)
        {
            _notification = notification;
            _user = user;
            _messenger = messenger;

            _notification.PropertyChanged += Notification_PropertyChanged;
        }

        public dravivioNotification Notification => _notification;
        public string Title => _notification.Title;
        /// <summary>
        /// The age is now minus creation time: now 10:30 and created 10:00 gives a 30-minute span
        /// for TimeSpanAgo to format. It only moves when WithNow supplies a new now.
        /// </summary>
        public string Created => UnitHelper.TimeSpanAgo(_now - _notification.Created);
        public bool IsReadAny => _notification.IsReadAny;

        public string LogoUrl => _notification.LogoUrl;

        /// <summary>
        /// When a logo URL is present no path icon is returned, so the logo and the type icon never
        /// appear together. The icon itself is a resource found by the key from TypeToIconName.
        /// </summary>
        public PathGeometry TypeIconData => LogoUrl != null ? null : UIHelper.GetResource<PathGeometry>(TypeToIconName());

        public Brush Background
        {
            get
            {
                // Only the maintenance-failure alert and promotion types get a coloured
                // background. TextForeground pairs these same two types with white text, so a type
                // added here needs adding there too.
                switch (_notification.Type)
                {
                    case dravivioNotificationType.AlertFailMaintenance:
                        return UIHelper.GetResource<Brush>("VTRedBrush");
                    case dravivioNotificationType.InformationPromotion:
                        return UIHelper.GetResource<Brush>("VTBlueBrush");
                    default:
                        return UIHelper.GetResource<Brush>("WindowBackgroundBrush");
                }
            }
        }

        public Brush TextForeground
        {
            get
            {
                switch (_notification.Type)
                {
                    case dravivioNotificationType.AlertFailMaintenance:
                    case dravivioNotificationType.InformationPromotion:
                        return UIHelper.GetResource<Brush>("VTWhiteBrush");
                    default:
                        return UIHelper.GetResource<Brush>("VTGrayBrush");
                }
            }
        }

        /// <summary>
        /// Returns this so it can be chained inside a LINQ Select. Raising Created makes bindings
        /// re-read the age text against the new now.
        /// </summary>
        public NotificationViewModel WithNow(DateTime now)
        {
            _now = now;
            NotifyOfPropertyChange(nameof(Created));
            return this;
        }

        public void OpenWebUrl()
        {
            var url = _notification.WebUrl;
            // A notification without a web URL is ignored with no message.
            if (url == null)
            {
                return;
            }

            OpenUriHelper.Open(url);
        }

        public void Read()
        {
            // Marking read and saving happen before navigation, and only when the local flag was
            // not already set, so repeated clicks do not save again.
            var notification = Notification;
            if (!notification.IsReadLocal)
            {
                notification.IsReadLocal = true;
                notification.Save();
            }

            // Types that point at a specific object pass notification.Value as the id string to a
            // starter. Every type not listed here, including chat, FTP estimate and the
            // maintenance alert, falls through to ReadOther.
            switch (notification.Type)
            {
                case dravivioNotificationType.FriendshipRequestReceived:
                case dravivioNotificationType.FriendshipRequestAccepted:
                case dravivioNotificationType.FriendshipRequestRejected:
                    ShowFriendshipManagement();
                    break;
                case dravivioNotificationType.CareerTrophyGained:
                case dravivioNotificationType.CareerLevelAchieved:
                case dravivioNotificationType.CareerLastRecordReminder:
                    ShowMyCareer();
                    break;
                case dravivioNotificationType.ChallengeStart:
                case dravivioNotificationType.ChallengeJoinReminder:
                case dravivioNotificationType.ChallengeStartReminder:
                case dravivioNotificationType.ChallengeEnd:
                case dravivioNotificationType.ChallengeEndReminder:
                case dravivioNotificationType.ChallengeNextStage:
                    ShowChallengeDetail(notification.Value);
                    break;
                case dravivioNotificationType.RoutePretraining:
                case dravivioNotificationType.RouteReadyForRide:
                    ShowRoutePretraining(notification.Value);
                    break;
                case dravivioNotificationType.WorkoutPretraining:
                    ShowWorkoutPretraining(notification.Value);
                    break;
                case dravivioNotificationType.OnlineRaceJoinedReminder:
                case dravivioNotificationType.OnlineRaceStartReminder:
                    ShowOnlineRace(notification.Value);
                    break;
                default:
                    ReadOther();
                    break;
            }
        }

        private void ReadOther()
        {
            // Text takes precedence over the web URL. A notification with text shows the detail
            // view bound to this view model, one with only a URL opens that URL, and one with
            // neither does nothing.
            if (!string.IsNullOrEmpty(Notification.Text))
            {
                var dlg = new NotificationDetailView();
                dlg.BindModel(this);
                _messenger.PublishOnUIThread(new MainNavigateMessage(dlg));                
            }
            else if (Notification.WebUrl != null)
            {
                OpenWebUrl();
            }
        }

        private void ShowFriendshipManagement()
        {
            // All three friendship types open the same friends-management page, built from the
            // current user's name; notification.Value is not used.
            var url = OpenUriHelper.GenerateUrlForFriendsManagement(_user.UserName);
            OpenUriHelper.Open(url);
        }

        private void ShowMyCareer()
        {
            _messenger.PublishOnUIThread(new MainNavigateMessage(new MyCareerView()));
        }

        private void ShowChallengeDetail(string strId)
        {
            var starter = new ChallengeDetailStarter();
            starter.Start(strId);
        }

        private void ShowRoutePretraining(string strId)
        {
            _routeStarter = new PretrainingRouteStarter();
            _routeStarter.Start(strId);
        }

        private void ShowWorkoutPretraining(string strId)
        {
            _workoutStarter = new PretrainingWorkoutStarter();
            _workoutStarter.Start(strId);
        }

        private void ShowOnlineRace(string strId)
        {
            var starter = new OnlineRaceDetailStarter();
            starter.Start(strId);
        }

        /// <summary>
        /// Maps the type to a resource key for TypeIconData. The grouping mirrors Read, and any
        /// type not listed gets the generic info icon.
        /// </summary>
        private string TypeToIconName()
        {
            switch (_notification.Type)
            {
                case dravivioNotificationType.AlertFailMaintenance:
                    return "vt_notification_alert";
                case dravivioNotificationType.ChatMessage:
                case dravivioNotificationType.ChatGroupMessage:
                    return "vt_notification_chat";
                case dravivioNotificationType.FriendshipRequestReceived:
                case dravivioNotificationType.FriendshipRequestAccepted:
                case dravivioNotificationType.FriendshipRequestRejected:
                    return "materialdesign_account_multiple";
                case dravivioNotificationType.CareerTrophyGained:
                case dravivioNotificationType.CareerLevelAchieved:
                case dravivioNotificationType.CareerLastRecordReminder:
                    return "materialdesign_trophy";
                case dravivioNotificationType.ChallengeStart:
                case dravivioNotificationType.ChallengeJoinReminder:
                case dravivioNotificationType.ChallengeStartReminder:
                case dravivioNotificationType.ChallengeEnd:
                case dravivioNotificationType.ChallengeEndReminder:
                case dravivioNotificationType.ChallengeNextStage:
                    return "materialdesign_shield";
                case dravivioNotificationType.FtpEstimate:
                    return "vt_ftp";
                case dravivioNotificationType.RoutePretraining:
                case dravivioNotificationType.RouteReadyForRide:
                    return "vt_terrain";
                case dravivioNotificationType.WorkoutPretraining:
                    return "vt_chart";
                case dravivioNotificationType.OnlineRaceJoinedReminder:
                case dravivioNotificationType.OnlineRaceStartReminder:
                    return "materialdesign_earth";
                default:
                    return "vt_notification_info";
            }
        }

        private void Notification_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The notification's property name is re-raised unchanged, so it only reaches bindings
            // when this class has a property of the same name. TypeIconData depends on LogoUrl and
            // so needs its own change notification.
            NotifyOfPropertyChange(e.PropertyName);
            if (e.PropertyName == nameof(LogoUrl))
            {
                NotifyOfPropertyChange(() => TypeIconData);
            }
        }
    }
}
