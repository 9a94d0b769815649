/*
 * Opens the online races screen for a race request. Each successful path publishes, on the UI
 * thread, a MainNavigateMessage that shows OnlineRacesView with the "scheduled" argument. The
 * string overload first parses the id. When parsing fails, it logs the problem and publishes an
 * error notification instead of navigating.
 */
using System;
using System.Reflection;
using Caliburn.Micro;
using alroVel;
using alroVel.Challenge;
using log4net;
using EvriNia.Main;

namespace EvriNia.OnlineRaces
{
        public class OnlineRaceDetailStarter
        {
                private readonly IEventAggregator _messenger;

                readonly dravivioChallengeManager _manager;

                public OnlineRaceDetailStarter()
                {
                        _messenger = IoC.Get<IEventAggregator>();
                        _manager = IoC.Get<dravivioChallengeManager>();
                }

                public void Start(int id)
                {
                     _messenger.PublishOnUIThread(new MainNavigateMessage(new OnlineRacesView("scheduled")));
                }

                public void Start(string strId)
                {
                        int id;
                        // Example: "42" calls Start(42), while "abc" reports "OnlineRace id=abc"
                        // and nothing navigates.
                        if (!int.TryParse(strId, out id))
                        {
                                NotifyError("OnlineRace id=" + strId);
                                return;
                        }

                        Start(id);
                }

                private void NotifyError(String err)
                {
                        log.Error(err);
                        _messenger.PublishOnUIThread(NotificationMessage.Error(err));
                }

                static log4net.ILog log = dravivioLogger.GetLogger(MethodInfo.GetCurrentMethod());
        }
}
