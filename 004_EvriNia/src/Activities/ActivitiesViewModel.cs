/*
 * Feeds the activities list with one dravivioActivityListItem per synchronized activity info,
 * newest first at start. Loading starts a synchronization. When it finishes, the list is rebuilt
 * in start-time order, which drops any filter that was applied. A FilterActivitiesMessage rebuilds
 * the list from all activities with type, distance, duration and sort applied. ShowDetail loads
 * the full activity and asks the main window to navigate to its detail view.
 */
using Caliburn.Micro;
using alroVel.Activity;
using alroVel.User;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using EvriNia.Activities.Detail;
using EvriNia.Controls;
using EvriNia.Main;
using System;
using alroVel.Synchronization;
using alroVel.Workout;
using alroVel.Route;
using alroVel;
using alroVel.Api;
using EvriNia.Settings;
using EvriNia.Routes;
using EvriNia.Routes.PreTraining;
using alroVel.Training;
using EvriNia.OtherRides;
using EvriNia.Workouts;

namespace EvriNia.Activities
{
    public class ActivitiesViewModel : SubscribedViewModelBase, IHandle<FilterActivitiesMessage>
    {
        #region Variables

        private dravivioSynchronizableCollection<dravivioActivityInfo> _activityInfos;

        private readonly dravivioActivityManager _activityManager;
        private readonly dravivioUser _user;
        private DialogService _dialogService;

        private IEnumerable<dravivioActivityListItem> _activities;
        #endregion

        #region Properties

        /// <summary>
        /// Builds new wrapper objects from the current collection on every read, so each list
        /// rebuild starts from the full, unfiltered set.
        /// </summary>
        private dravivioActivityListItem[] AllActivities
        {
            get
            {
                return Array.ConvertAll(_activityInfos.ToArray(), a => new dravivioActivityListItem(a));
            }
        }

        public dravivioUser User
        {
            get
            {
                return _user;
            }
        }

        public IEnumerable<dravivioActivityListItem> Activities
        {
            get
            {
                return _activities;
            }
            set
            {
                // Reference comparison only; since every rebuild produces a new array, this just
                // skips reassigning the identical instance.
                if (_activities == value)
                {
                    return;
                }
                _activities = value;
                NotifyOfPropertyChange(() => Activities);
            }
        }

        #endregion

        #region Constructor

        public ActivitiesViewModel()
        {
            _user = IoC.Get<dravivioUsersManager>().LoggedUser;
            _dialogService = IoC.Get<DialogService>();

            _activityManager = IoC.Get<dravivioActivityManager>();
            _activityInfos = _activityManager.ActivityInfos;

            // Writes the field directly, so no change notification is raised for this initial
            // list.
            _activities = AllActivities.OrderByDescending(a => a.StartTime)
                                       .ToArray();
        }

        #endregion

        #region Methods

        protected override void DoSubscribe()
        {
            base.DoSubscribe();

            // The handler is attached only while subscribed, so a synchronization started by
            // DoLoad updates the list only if the view model is subscribed.
            _activityInfos.SynchronizationFinished += _activityInfos_SynchronizationFinished;
        }

        protected override void DoUnsubscribe()
        {
            base.DoUnsubscribe();

            _activityInfos.SynchronizationFinished -= _activityInfos_SynchronizationFinished;
        }

        protected override void DoLoad()
        {
            base.DoLoad();

            // Results arrive later through SynchronizationFinished, not as a return value here.
            _activityInfos.Synchronize();
        }

        /// <summary>
        /// Runs whether or not synchronization succeeded. It re-reads ActivityInfos from the
        /// manager and resets the list to newest-first, without reapplying the current filter
        /// selection.
        /// </summary>
        private void _activityInfos_SynchronizationFinished(dravivioISynchronizable syncObject, bool success)
        {
            ProgressVisible(false);
            _activityInfos = _activityManager.ActivityInfos;

            Activities = AllActivities.OrderByDescending(a => a.StartTime)
                                      .ToArray();
        }

        /// <summary>
        /// Shows progress while the full activity is fetched or read from the manager. A null
        /// result is treated as a failed download and reported with the activity name as format
        /// argument.
        /// </summary>
        public async void ShowDetail(dravivioActivityListItem activityItem)
        {
            NotificationHide();
            var info = activityItem.Activity;

            ProgressVisible(true);
            var downloaded = await _activityManager.GetOrLoadActivity(info);
            ProgressVisible(false);
            if (downloaded == null)
            {
                NotificationError(String.Format(Resources.errActivityDownload + " " + Properties.Resources.errInternetTryAgain, info.ActivityName));
                return;
            }
            _messenger.PublishOnUIThread(new MainNavigateMessage(new ActivityDetailView(downloaded, false)));
        }

        /// <summary>
        /// Applies the filters in fixed order: training type, distance, duration, then sort. The
        /// query is deferred until ToArray, so no filter step runs before that call.
        /// </summary>
        public void Handle(FilterActivitiesMessage message)
        {
            // Starts from a fresh snapshot of all activities, so filters from an earlier message
            // never stack with the new ones.
            var query = from activity in AllActivities
                        select activity;
            query = ActivitiesFilter.Select(query, message.Type);
            query = ActivitiesFilter.Limit(query, message.Distance);
            query = ActivitiesFilter.Limit(query, message.Duration);
            query = ActivitiesFilter.Sort(query, message.SortedBy);
            
            Activities = query.ToArray();
        }

        #endregion
    }
}
