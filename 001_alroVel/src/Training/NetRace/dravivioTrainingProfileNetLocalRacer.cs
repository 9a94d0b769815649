/*
 * Represents the local user in an online race and links it, by user id, to that user's online
 * rider record. It starts at the rider's stored distance when the route can locate that point, and
 * it jumps ahead whenever the server reports a greater distance. When the main race (not warm-up)
 * starts after time has already elapsed, it pads the main activity with a pause covering those
 * seconds. If the padding was applied, it strips that many leading values from every timeseries
 * when the training finishes while the activity is still started.
 */
using System;
using System.Linq;
using alroVel.Activity;
using alroVel.OnlineRace;
using alroVel.Route;
using alroVel.Training.Member;
using alroVel.Training.Profile;
using alroVel.User;

namespace alroVel.Training.NetRace
{
    public class dravivioTrainingProfileNetLocalRacer: dravivioTrainingProfileLocalUser, dravivioINetRaceTraininMember
    {
        private dravivioOnlineRider rider;
        
        /// <summary>
        /// Number of values padded at race start; zero means there is nothing to strip at the
        /// finish.
        /// </summary>
        int _valuesCountInitHack;

        public dravivioTrainingProfileNetLocalRacer(dravivioTrainingNetRace netRace, dravivioUser user, dravivioActivityManager activityManager)
            : base(netRace, user, activityManager)
        {
            rider = netRace.NetRace.GetRiderById(user.Id);

            // The race number is taken from the server record, and the RaceNumber setter ignores
            // later assignments.
            _raceNumber = this.rider.RaceNumber;

            // pro jistotu (by neco jim nemela kleslat) - pokud nejde najit nove umisteni - zustane to tam, kde to bylo
            if (dravivioRouteMath.GetLatLonFromDest(ProfileTraining.Route, rider.Distance, out _latitude, out _longitude, out _altitude))
            {
                _distance = rider.Distance;
            }
        }

        protected override string GetActivityName()
        {
            return string.Format("Online Race - {0}",
                base.GetActivityName());
        }

        protected override string GetWarmUpActivityName()
        {
            return string.Format("{0} - {1}", "Warm Up", base.GetActivityName());
        }

        protected override string GetCoolDownActivityName()
        {
            return string.Format("{0} - {1}", "Cool Down", base.GetActivityName());
        }

        protected override void training_TrainingStarted(dravivioTraining training)
        {
            base.training_TrainingStarted(training);
            // Only the main race gets the race id and the start padding; the activity is saved in
            // both cases.
            if (!training.WarmUpActive)
            {
                mainActivity.NetRaceID = ((dravivioTrainingNetRace)training).NetRace.Id;
                PadMainActivityStartHack();
            }
            mainActivity.Save();
        }

        protected override void training_TrainingFinished(dravivioTraining training)
        {
            // Padding is stripped only while the main activity is still in the Started state.
            if(mainActivity.State == dravivioActivityState.Started) RemovePadMainActivityStartHack();
            base.training_TrainingFinished(training);
        }

        public override int RaceNumber
        {
            get
            {
                return base.RaceNumber;
            }
            // Assignments are ignored, so the race number stays as the server assigned it.
            set
            {

            }
        }
        

        public dravivioOnlineRider NetRider
        {
            get
            {
                return this.rider;
            }
        }

        protected override void TrainingChanged()
        {
            // Example: with a route length of 10000 and a server distance of 10250, the local
            // distance becomes 10000; a server distance at or below the local one changes nothing.
            if (rider.Distance > this.Distance)
            {
                if (dravivioRouteMath.GetLatLonFromDest(ProfileTraining.Route, rider.Distance, out _latitude, out _longitude, out _altitude))
                {
                    _distance = Math.Min((double)ProfileTraining.Route.OverView.Length, rider.Distance);
                }
            }
            base.TrainingChanged();
        }

        /// <summary>
        /// Fix for start of the race, has to be called once. If value count is different, new
        /// value is rounded up to the closest whole second. This behaviour cannot be changed except
        /// of the use of start offset, becaouse of the watt delay.
        /// </summary>
        private void PadMainActivityStartHack()
        {
            // Example: joining 37.8 s after the start gives 37 padded values and a pause from 0
            // lasting 37.8 s.
            _valuesCountInitHack = (int)training.ElapsedTime;

            // No padding when values are already recorded or when less than one second has
            // elapsed; the counter is reset to 0 so that nothing is stripped later.
            if (valuesCount > 0 || _valuesCountInitHack < 1) { _valuesCountInitHack = 0; return; }

            valuesCount = _valuesCountInitHack;
            mainActivity.Pauses.Add(new dravivioActivityPause() { Start = 0, Duration = training.ElapsedTime });
        }

        private void RemovePadMainActivityStartHack()
        {
            // Drops the first N serialized values from every timeseries, e.g. with N = 37 the
            // first 37 values go.
            if (_valuesCountInitHack <= 0) return;

            foreach (var tsm in mainActivity.Timeseries)
            {
                var oldV = tsm.SerializeValues;
                tsm.SerializeValues = oldV.Skip(_valuesCountInitHack).ToArray();
            }
        }
        
    }
}
