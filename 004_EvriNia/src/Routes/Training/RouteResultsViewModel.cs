/*
 * Builds the route leaderboard shown after a ride. RouteResult is one row. It is either a timed
 * result with time and delay, or a provisional result with lead, heart rate, power and speed.
 * RouteResultsViewModel fills its rows in one of two ways. The final constructor ranks the local
 * user against the route's stored records. The provisional constructor leaves the rows empty until
 * a matching RouteResultsResponseMessage arrives through Handle. Close publishes a close-results
 * message that names the owning training view model.
 */
using System;
using System.Linq;
using Caliburn.Micro;
using alroVel.Route.SplitResult;
using alroVel.Training.Profile;
using alroVel.User;
using EvriNia.Routes.Messages;

namespace EvriNia.Routes.Training
{
    public class RouteResult
    {
        #region Properties

        public int Place { get; set; }
        public string UserPlace
        {
            get
            {

                // Places above 100 are shown as "100+"; for example, 100 shows as "100" and 101 as
                // "100+".
                if (Place <= 100)
                {
                    return Place.ToString();
                }

                return "100+";
            }
        }
        public string AvatarURL { get; private set; }
        public string CountryCode { get; private set; }
        public string Name { get; private set; }
        public TimeSpan Time { get; private set; }
        public TimeSpan Delay { get; private set; }
        public double Speed { get; private set; }
        public double Power { get; private set; }
        public double HeartRate { get; private set; }
        public double Lead { get; set; }
        public string LeadString { get; set; }
        public bool ProvisionalResult { get; private set; }

        #endregion

        /// <summary>
        /// A provisional row sets ProvisionalResult to true, and Time and Delay stay at zero.
        /// </summary>
        public RouteResult(int place, string avatarUrl, string countrycode, string userName, double lead, string leadString, double heartRate, double power, double speed)
        {
            Place = place;
            AvatarURL = avatarUrl;
            CountryCode = countrycode;
            Name = userName;
            Lead = lead;
            LeadString = leadString;
            HeartRate = heartRate;
            Power = power;
            Speed = speed;
            ProvisionalResult = true;
        }

        /// <summary>
        /// A timed row leaves ProvisionalResult false, and the lead fields stay unset.
        /// </summary>
        public RouteResult(int place, string avatarURL, string countryCode, string name, TimeSpan time, TimeSpan delay)
        {
            Place = place;
            AvatarURL = avatarURL;
            CountryCode = countryCode;
            Name = name;
            Time = time;
            Delay = delay;
        }
    }

    public class RouteResultsViewModel : SubscribedViewModelBase, IHandle<RouteResultsResponseMessage>
    {
        #region Fields

        private RouteResult _userResult;
        private RouteResult[] _results;

        private readonly bool provisional;
        private readonly dravivioTrainingProfileLocalUser localUser;

        private readonly ProfileTrainingViewModel owner;

        #endregion

        #region Properties

        public RouteResult UserResult
        {
            get { return _userResult; }
        }

        public RouteResult[] Results
        {
            get { return _results; }
        }

        public dravivioUser User { get; private set; }

        #endregion

        /// <summary>
        /// Provisional mode builds no rows, so Results and UserResult stay null until Handle
        /// accepts a response for this local user.
        /// </summary>
        public RouteResultsViewModel(dravivioTrainingProfileLocalUser localUser, bool provisional, ProfileTrainingViewModel owner)
        {
            this.owner = owner;
            this.provisional = provisional;
            this.localUser = localUser;
            User = localUser.User;
        }
        public RouteResultsViewModel(dravivioTrainingProfileLocalUser localUser, ProfileTrainingViewModel owner)
        {
            if (localUser == null)
            {
                throw new ArgumentNullException("localUser");
            }

            this.owner = owner;

            var records = localUser.ProfileTraining.Route.Records;
            // The first record is taken as the best time. With no records, MaxValue is used, so
            // the user's finish time becomes the best.
            TimeSpan bestTime = records.FirstOrDefault()?.Time ?? TimeSpan.MaxValue;
            if (localUser.FinishTime < bestTime)
            {
                bestTime = localUser.FinishTime;
            }

            // The user's result is built first, because GetResults uses its place to decide where
            // it goes in the list.
            _userResult = GetMyResult(localUser.User, localUser.FinishTime, records, bestTime);
            _results = GetResults(records, _userResult, bestTime);
        }

        private static RouteResult GetMyResult(dravivioUser user, TimeSpan time, dravivioUserSplitResult[] records, TimeSpan bestTime)
        {
            // The place is one more than the number of strictly faster records, so an equal time
            // ranks ahead of it. For example, with records at 10:00, 11:00 and 12:00 and a time of
            // 11:00, the place is 2.
            int place = records.Count(a => a.Time < time) + 1;
            // The delay is zero when the user's time is the best time.
            var delay = time > bestTime ? time - bestTime : TimeSpan.Zero;
            return new RouteResult(place, user.AvatarURL, user.CountryCode, user.UserName, time, delay);
        }
        private static RouteResult CreateResult(dravivioUserSplitResult record, TimeSpan bestTime)
        {
            return new RouteResult(record.Position, record.UserAvatarURL, record.UserCountryCode, record.UserName, record.Time, record.Time - bestTime);
        }
        private static RouteResult[] GetResults(dravivioUserSplitResult[] records, RouteResult userResult, TimeSpan bestTime)
        {
            var results = new System.Collections.Generic.List<RouteResult>(11);

            // A top-10 user takes one of the ten slots, so only 9 records are used. Otherwise 10
            // records are used and the user is left out of the list.
            bool userInTop10 = userResult.Place <= 10;
            int takeCount = userInTop10 ? 9 : 10;

            foreach (var record in records.Take(takeCount))
            {
                results.Add(CreateResult(record, bestTime));
            }

            if (userInTop10)
            {
                // Place - 1 never exceeds the number of records taken, because the place is at
                // most one more than the record count. For example, place 3 inserts the user at
                // index 2 among the first 9 records.
                results.Insert(userResult.Place - 1, userResult);
            }

            // Rows are renumbered from 1 in list order, which overwrites each record's stored
            // Position.
            var place = 1;
            foreach (var result in results)
            {
                result.Place = place++;
            }

            return results.ToArray();
        }

        public void Close()
        {
            var message = TrainingMessage.CloseRouteResults;
            message.Sender = owner;
            _messenger.PublishOnUIThread(message);
        }

        public void Handle(RouteResultsResponseMessage message)
        {
            // Responses are ignored in final mode and for any other local user.
            if (!provisional || message.LocalUser != localUser)
            {
                return;
            }

            _results = message.Results.ToArray();
            _userResult = message.UserResult;

            // Both notifications are needed, because the view reads the user row and the list
            // separately.
            NotifyOfPropertyChange(() => UserResult);
            NotifyOfPropertyChange(() => Results);
        }
    }
}
