/*
 * Opens the pretraining screen for a workout given by id, either as an int or as a string. A
 * workout the workout manager already knows is shown at once. Otherwise a progress indicator is
 * shown while the workout downloads and is hidden afterwards; the result then either opens the
 * screen or raises an error notification. A string that is not an integer is logged and reported
 * as an error without any lookup.
 */
using System;
using System.Windows;
using Caliburn.Micro;
using alroVel;
using alroVel.Workout;
using log4net;
using EvriNia.Main;
using EvriNia.Training;

namespace EvriNia.Workouts
{
    public class PretrainingWorkoutStarter
    {
        static log4net.ILog log = dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());

        readonly IEventAggregator _messenger;

        dravivioWorkoutManager _manager;
    
        public PretrainingWorkoutStarter()
        {
            _messenger = IoC.Get<IEventAggregator>();
            _manager = IoC.Get<dravivioWorkoutManager>();
        }

        /// <summary>
        /// This is async void, so callers cannot await the download. The progress hide is published
        /// after the download returns and before the null check.
        /// </summary>
        public async void Start(int id)
        {
            var workout = _manager.GetWorkoutById(id);

            if (workout != null)
            {
                Start(workout);
            }
            else
            {
                _messenger.PublishOnUIThread(MainProgressMessage.Show);
                // Download the workout
                workout = await _manager.DownloadWorkoutById(id);

                _messenger.PublishOnUIThread(MainProgressMessage.Hide);
                if (workout == null)
                {
                    DownloadFail(id);
                }
                else
                {
                    Start(workout);
                }
            }
        }

        public void Start(string strId)
        {
            int id;
            if (!int.TryParse(strId, out id))
            {
                NotifyError("Wrong workout id=" + strId);
            }
            else
            {
                Start(id);
            }
           
        }

        private void Start(dravivioWorkout workout)
        {
            // Navigates by publishing a MainNavigateMessage that carries a new PretrainingView.
            _messenger.PublishOnUIThread(new MainNavigateMessage(new PretrainingView(workout)));
        }

        void DownloadFail(int id)
        {
            log.Warn("Failed download of workout id=" + id);
            _messenger.PublishOnUIThread(NotificationMessage.Error(Resources.txtWorkoutDownloadFail));
        }

        void NotifyError(string err)
        {
            log.Error(err);
            _messenger.PublishOnUIThread(NotificationMessage.Error(err));
        }
    }
}
