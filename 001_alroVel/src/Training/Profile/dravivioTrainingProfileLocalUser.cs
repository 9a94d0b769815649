using System;
using System.Collections.Generic;
using System.Linq;
using alroVel.Activity;
using alroVel.Device;
using alroVel.Route;
using alroVel.Training.Member;
using alroVel.User;

namespace alroVel.Training.Profile
{
    /// <summary>
    /// A rider of this computer on a route: he moves along it at his speed, the trainer gets the route's slope where
    /// he is (or the power it takes there), and he finishes at its end.
    /// </summary>
    public class dravivioTrainingProfileLocalUser : dravivioTrainingLocalUser, dravivioITrainingProfileLocalMember
    {
        protected double _distance;
        protected double _altitude;
        protected double _latitude;
        protected double _longitude;
        protected int _raceNumber;

        private double elapsedDistance;
        private bool inFinish;
        private TimeSpan finishTime;

        private dravivioWeakEvent<dravivioTrainingMemberAction> _onFinish;

        public event dravivioTrainingMemberAction onFinish { add { _onFinish += value; } remove { _onFinish -= value; } }

        public dravivioTrainingProfileLocalUser(dravivioTrainingProfile training, dravivioUser user, dravivioActivityManager activityManager)
            : base(training, user, activityManager)
        {
            MoveTo(0);
        }

        public dravivioTrainingProfile ProfileTraining
        {
            get { return (dravivioTrainingProfile)training; }
        }

        /// <summary>Where the rider is on the route in m.</summary>
        public double Distance
        {
            get { return _distance; }
        }

        /// <summary>The distance ridden on the route in m.</summary>
        public double ElapsedDistance
        {
            get { return elapsedDistance; }
        }

        public double Altitude
        {
            get { return _altitude; }
        }

        public double Latitude
        {
            get { return _latitude; }
        }

        public double Longitude
        {
            get { return _longitude; }
        }

        /// <summary>The route's slope where the rider is in %.</summary>
        public double Slope
        {
            get { return dravivioRouteMath.GetSlopeInDistance(ProfileTraining.Route.GeometryPoints, _distance); }
        }

        /// <summary>The share of the route's slope the trainer gives in % (100: all of it).</summary>
        public float RealityMode { get; set; } = 100;

        public virtual int RaceNumber
        {
            get { return _raceNumber; }
            set { _raceNumber = value; }
        }

        /// <summary>The rider reached the end of the route.</summary>
        public bool InFinish
        {
            get { return inFinish; }
        }

        /// <summary>The ride's time at the end of the route.</summary>
        public TimeSpan FinishTime
        {
            get { return finishTime; }
        }

        private double RouteLength
        {
            get { return ProfileTraining.Route.OverView.Length; }
        }

        /// <summary>
        /// Outside a race the rider may jump to another place of the route (also back to its start for another loop).
        /// </summary>
        public bool IsSkipToDistanceAllowed()
        {
            return !ProfileTraining.RaceMode;
        }

        public bool SkipToDistance(double distToSkip)
        {
            if (!IsSkipToDistanceAllowed() || distToSkip < 0 || distToSkip > RouteLength)
                return false;
            lock (this)
            {
                MoveTo(distToSkip);
                inFinish = false;
            }
            return true;
        }

        protected override string GetActivityName()
        {
            return ProfileTraining.Route.OverView.Name;
        }

        protected override string GetWarmUpActivityName()
        {
            return string.Format("{0} - {1}", dravivioActivity.WarmUpActivityName, GetActivityName());
        }

        protected override string GetCoolDownActivityName()
        {
            return string.Format("{0} - {1}", dravivioActivity.CoolDownActivityName, GetActivityName());
        }

        protected override void InitActivity(dravivioActivity activity)
        {
            activity.SetVirtualRouteIdSafe(ProfileTraining.Route.OverView.ID);
            activity.RaceRecord = ProfileTraining.RaceMode && activity.ActivityType == dravivioActivity.dravivioActivityType.normal;
        }

        protected override double GetCurrentSlope()
        {
            return IsOnRoute ? Slope : 0;
        }

        /// <summary>The ride itself (not its warm-up or cool-down) moves the rider along the route.</summary>
        private bool IsOnRoute
        {
            get { return training.IsStarted && !training.IsFinished && !training.WarmUpActive && !training.CoolDownActive; }
        }

        protected override IEnumerable<dravivioAttribute> GetRecordedAttributes()
        {
            var attributes = base.GetRecordedAttributes();
            return IsOnRoute ? attributes.Concat(new[] { dravivioAttribute.Altitude, dravivioAttribute.Slope }) : attributes;
        }

        protected override void Ride(double seconds)
        {
            double before = ActivityDistance;
            base.Ride(seconds);
            if (!IsOnRoute)
                return;

            if (!inFinish)
            {
                double ridden = ActivityDistance - before;
                elapsedDistance += ridden;
                MoveTo(Math.Min(RouteLength, _distance + ridden));
            }
            SetValue(new dravivioDeviceAttributeValue(null, dravivioAttribute.Distance, _distance));
            SetValue(new dravivioDeviceAttributeValue(null, dravivioAttribute.Altitude, _altitude));
            SetValue(new dravivioDeviceAttributeValue(null, dravivioAttribute.Slope, Slope));
            if (!inFinish && _distance >= RouteLength)
            {
                inFinish = true;
                finishTime = TimeSpan.FromSeconds(training.ElapsedTime);
                if (ProfileTraining.RaceMode)
                    mainActivity.DurationPrecise = finishTime;
                CallEvent(_onFinish, this);
            }
        }

        protected override void ControlResistance()
        {
            if (IsOnRoute)
                SetTrainerSlope((float)Slope * RealityMode / 100);
            else
                base.ControlResistance();
        }

        private void MoveTo(double distance)
        {
            _distance = distance;
            dravivioRouteMath.GetLatLonFromDest(ProfileTraining.Route, distance, out _latitude, out _longitude, out _altitude);
        }
    }
}
