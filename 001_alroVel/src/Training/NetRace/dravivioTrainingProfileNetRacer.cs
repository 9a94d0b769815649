/*
 * Shows a remote online rider as a training member driven only by server data. Each Refresh places
 * it on the route at the rider's distance and stores a fresh set of distance, speed, power and
 * heart-rate values. It then raises a value-changed event for each of them, and raises onFinish
 * once, the first time the status is Finished. The race calls Refresh after each server update,
 * and the constructor calls it once. Skipping distance is never allowed, and the race number
 * cannot be set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using alroVel.OnlineRace;
using alroVel.Route;
using alroVel.Training.Member;
using alroVel.Training.Profile;

namespace alroVel.Training.NetRace
{
    public class dravivioTrainingProfileNetRacer : dravivioTrainingMember, dravivioINetRaceTraininMember
    {
        private dravivioOnlineRider _rider;
        private dravivioTrainingNetRace _race;
        
        private double _altitude;
        private double _latitude;
        private double _longitude;

        /// <summary>
        /// Guard so that onFinish is raised only on the first Refresh that sees a Finished status.
        /// </summary>
        private bool _finished;
        private dravivioWeakEvent<dravivioTrainingMemberAction> _onFinish;
        public event dravivioTrainingMemberAction onFinish
        {
            // Subscriptions are routed into the _onFinish store, which CallEvent raises in
            // Refresh.
            add
            {
                this._onFinish += value;
            }
            remove
            {
                this._onFinish -= value;
            }
        }

        public dravivioTrainingProfileNetRacer(dravivioOnlineRider rider, dravivioTrainingNetRace race) : base(race)
        {
            this._race = race;
            this._rider = rider;
            this.Refresh();
        }

        public void Refresh()
        {
            // The coordinates are recomputed from the current server distance on each refresh.
            dravivioRouteMath.GetLatLonFromDest(_race.Route, Distance, out _latitude, out _longitude, out _altitude);

            List<dravivioAttributeValue> attrs = new List<dravivioAttributeValue>();
            attrs.Add(new dravivioAttributeValue(dravivioAttribute.Dest, Distance));
            attrs.Add(new dravivioAttributeValue(dravivioAttribute.Speed, this._rider.Speed));
            attrs.Add(new dravivioAttributeValue(dravivioAttribute.Power, this._rider.Power));
            attrs.Add(new dravivioAttributeValue(dravivioAttribute.HeartRate, this._rider.HeartRate));

            // onFinish is raised before lastActivityValues and the value events are updated.
            if (_rider.Status == dravivioOnlineRiderStatus.Finished && !_finished)
            {
                _finished = true;
                CallEvent(_onFinish,this);
            }
            // Replaced before the events are raised, so handlers that read the last values see the
            // new ones.
            lastActivityValues = attrs.ToArray();

            foreach (var attr in attrs)
            {
                CallEvent(this._ValueChanged, this, attr);
            }
        }

        public dravivioOnlineRider NetRider
        {
            get
            {
                return _rider;
            }
        }

        public double Distance
        {
            get
            {
                return _rider.Distance;
            }
        }

        public double ElapsedDistance
        {
            get
            {
                // Reports the same server distance as Distance.
                return _rider.Distance;
            }
        }

        public double Altitude
        {
            get
            {
                return _altitude;
            }
        }

        public double Longitude
        {
            get
            {
                return _longitude;
            }
        }

        public double Latitude
        {
            get
            {
                return _latitude;
            }
        }

        public int RaceNumber
        {
            get
            {
                return _rider.RaceNumber;
            }

            // Assignments are ignored; the number always comes from the server record.
            set
            {

            }
        }

        public bool SkipToDistance(double distToSkip)
        {
            // Remote racers cannot be moved along the route locally, so skipping always fails.
            return false;
        }

        public bool IsSkipToDistanceAllowed()
        {
            return false;
        }

        public override string MemberName
        {
            get
            {
                return _rider.UserName;
            }
        }

        public override string MemberAvatarUrl
        {
            get
            {
                return _rider.UserAvatarURL;
            }
        }

        public override string MemberCountryCode
        {
            get
            {
                return _rider.UserCountryCode;
            }
        }

        public TimeSpan FinishTime
        {
            get
            {
                // Zero until the rider has finished; e.g. a RideTime of 1834.5 gives 00:30:34.5.
                if (_rider.Status == dravivioOnlineRiderStatus.Finished)
                {
                    return TimeSpan.FromSeconds(_rider.RideTime);
                }
                return TimeSpan.Zero;
            }
        }
    }
}
