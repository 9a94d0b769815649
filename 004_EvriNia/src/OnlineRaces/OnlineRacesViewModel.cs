/*
 * Drives the online races tab control. On load it subscribes to the race manager's
 * SynchronizationFinished, compares the clock with server time, and starts a forced resync; on
 * unload it unsubscribes. RefreshList shows the main progress indicator, and the finish handler
 * hides it whatever success flag it receives. Tab content is created on demand from three name
 * constants. The manager and time service come from IoC at construction.
 */
using System;
using EvriNia.Controls;
using alroVel;
using Caliburn.Micro;
using alroVel.OnlineRace;
using alroVel.Synchronization;
using EvriNia.Main;
using EvriNia.Properties;

namespace EvriNia.OnlineRaces
{
    /// <summary>
    /// This tab shows all online races
    /// </summary>
    public class OnlineRacesViewModel : TabControlViewModel
    {
        private readonly dravivioOnlineRaceManager _manager;
        private readonly ServerTimeService _serverTimeService;

        public OnlineRacesViewModel()
        {
            _manager = IoC.Get<dravivioOnlineRaceManager>();
            _serverTimeService = IoC.Get<ServerTimeService>();
        }

        private void manager_SynchronizationFinished(dravivioISynchronizable syncObject, bool success)
        {
            // hide progress when synchronization is finished
            this._messenger.PublishOnUIThread(MainProgressMessage.Hide);
        }

        protected override void DoLoad()
        {
            base.DoLoad();
            // The handler is attached before RefreshList starts the sync, so that the sync's
            // finish hides the progress it showed.
            this._manager.SynchronizationFinished += new dravivioSynchronizableFinishAction(this.manager_SynchronizationFinished);

            this.CheckServerTimeOffset();

            this.RefreshList();
        }

        protected override void DoUnload()
        {
            this._manager.SynchronizationFinished -= this.manager_SynchronizationFinished;

            base.DoUnload();
        }

        /// <summary>
        /// Being async void, this runs without DoLoad waiting for it, so RefreshList starts before
        /// the time check ends.
        /// </summary>
        private async void CheckServerTimeOffset()
        {
            var success = await _serverTimeService.Refresh();
            var offset = _serverTimeService.TimeOffset;

            if (!success)
            {
                // A failed refresh gives a warning that ends with the try-again text. In that case
                // the offset is not compared.
                this._messenger.PublishOnUIThread(NotificationMessage.Warn(Sydenor.Translations.OnlineRaces.serverTimeFailedWarning + " "  + Properties.Resources.errInternetTryAgain));
            }
            else if (Math.Abs(offset.TotalMinutes) >= 5)
            {
                var localTime = DateTime.Now;
                // Server time is estimated as local time plus the offset. For example, local 10:00
                // with an offset of plus 7 minutes shows 10:07.
                var serverTime = localTime.Add(offset);
                this._messenger.PublishOnUIThread(NotificationMessage.Warn(string.Format(Sydenor.Translations.OnlineRaces.serverTimeBigDifferenceWarning, localTime, serverTime)));
            }
        }

        public const string MY_RACES = "myraces";
        public const string SCHEDULED = "scheduled";
        public const string FINISHED = "finished";

        protected override object GetTabContent(string tabName)
        {
            switch (tabName)
            {
                case MY_RACES:
                    return new MyRacesView();

                case SCHEDULED:
                    return new ScheduledView();

                case FINISHED:
                    return new FinishedView();
            }

            // An unknown tab name is logged, and the tab gets null content.
            dravivioLogger.GetLogger(this).Error("Unknown tabName = " + tabName);
            return null;
        }

        public void RefreshList()
        {
            this._messenger.PublishOnUIThread(MainProgressMessage.Show);
            // The cache is cleared before the forced sync, so the list is rebuilt from fresh data.
            this._manager.ClearCache();
            this._manager.ForceSynchronize();
        }
    }
}
