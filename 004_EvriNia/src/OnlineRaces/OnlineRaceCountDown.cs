/*
 * Builds a status line for one online race and keeps it current. Start subscribes to race changes,
 * looks up the given user's rider entry and starts a half-second DispatcherTimer whose ticks
 * rebuild Text; Stop undoes the subscription and the timer. Text raises PropertyChanged only when
 * the string actually differs, so ticks that produce the same text do not notify.
 */
using System;
using System.Windows.Threading;
using alroVel;
using alroVel.OnlineRace;
using log4net;
using EvriNia.Helper;
using EvriNia.Main;

namespace EvriNia.OnlineRaces
{
       public class OnlineRaceCountDown : Caliburn.Micro.PropertyChangedBase
        {
                readonly ServerTimeService _serverTimeService;

                readonly int _userId;
                private readonly dravivioOnlineRace _race;
                private dravivioOnlineRider _riderUser;

                DispatcherTimer _timer;
                private string _text;

                public OnlineRaceCountDown(dravivioOnlineRace race, int userId)
                {
                        Preconditions.CheckNotNull(race, "race");
                        _race = race;
                        _userId = userId;
                        _serverTimeService = Caliburn.Micro.IoC.Get<ServerTimeService>();
                }

                public string Text
                {
                        get => _text;
                        private set
                        {
                                if (_text== value)
                                        return;

                                _text = value;
                                NotifyOfPropertyChange(()=>Text);
                        }
                }

                /// <summary>
                /// Text is refreshed at the end so it is filled before the first tick, half a
                /// second later.
                /// </summary>
                public void Start()
                {
                        _race.PropertyChanged += Race_PropertyChanged;
                        LoadRider();

                        _timer = new DispatcherTimer();
                        _timer.Interval = TimeSpan.FromSeconds(0.5);
                        _timer.Tick += timer_Tick;
                        _timer.Start();

                        RefreshText();
                }

                /// <summary>
                /// Can be called repeatedly: removing a handler that is not attached does nothing,
                /// and the timer is released only while it is non-null.
                /// </summary>
                public void Stop()
                {
                        _race.PropertyChanged -= Race_PropertyChanged;

                        if (_timer != null)
                        {
                                _timer.Stop();
                                _timer.Tick -= timer_Tick;
                                _timer = null;
                        }
                }

                /// <summary>
                /// Checks run in priority order: race ended, then this user finished, then race
                /// started, then a countdown based on server time. Example: StartTime 10:00:00 and
                /// server time 09:58:30 leave a span of 1:30, which UnitHelper.TimeSpanStr formats
                /// after countDownText.
                /// </summary>
                public void RefreshText()
                {
                        if (_race.IsFinished())
                        {
                                // A finished race cannot change state again, so the timer and
                                // subscription are released here, including when this runs from a
                                // tick.
                                Text = Resources.txtRaceEnded;
                                Stop();
                                return;
                        }

                        // When _riderUser is null, this case is skipped and the race-time checks
                        // decide the text.
                        if (_riderUser != null && _riderUser.Status == dravivioOnlineRiderStatus.Finished)
                        {
                                Text = Resources.txtYouHaveFinished;
                                return;
                        }

                        // Server time is used instead of the local clock, so the countdown follows
                        // the server's notion of the start time.
                        DateTime now = _serverTimeService.GetServerTime();
                        TimeSpan timeToStart = _race.StartTime - now;
                        // A remaining span of exactly zero still shows the countdown; only a
                        // negative span reports the race as started.
                        if (timeToStart < TimeSpan.Zero)
                        {
                                Text = Sydenor.Translations.OnlineRaces.raceStarted;
                                return;
                        }

                        var strCount = UnitHelper.TimeSpanStr(timeToStart);
                        Text = $"{Sydenor.Translations.OnlineRaces.countDownText} {strCount}";
                }


                void timer_Tick(object sender, EventArgs e)
                {
                        RefreshText();
                }




                void LoadRider()
                {
                        _riderUser = _race.GetRiderById(_userId);
                }

                /// <summary>
                /// Only a change to Riders reloads the rider entry, so a registration change is
                /// reflected on the next refresh.
                /// </summary>
                void Race_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
                {
                        if (e.PropertyName == nameof(_race.Riders))
                                LoadRider();
                }
        }
}
