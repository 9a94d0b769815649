/*
 * Replays a recorded ride of the route as a rider. The constructor turns the recording's speed
 * samples into cumulative distances. After the training has started, each change of its time
 * outside warm-up and cool-down puts the partner at the distance reached by then, interpolating
 * within a sample. Each move sets his speed, power, cadence, heart rate and distance values and
 * raises onFinish once at the route's end. Dispose unsubscribes from the training.
 */
using System;
using System.Linq;
using alroVel.Activity;
using alroVel.Route;
using alroVel.Training.Member;
using alroVel.Training.Profile;

namespace alroVel.Training.VirtualPartner
{
    /// <summary>
    /// A rider of a record of the route riding with the user: he is where his recorded ride was at the ride's time.
    /// </summary>
    public class dravivioTrainingProfileVirtualPartner : dravivioTrainingMember, dravivioITrainingProfileMember
    {
        /// <summary>
        /// Read from the recording at each move; a series the recording lacks is left out.
        /// </summary>
        private static readonly dravivioAttribute[] ShownAttributes =
            { dravivioAttribute.Speed, dravivioAttribute.Power, dravivioAttribute.Cadence, dravivioAttribute.HeartRate };

        private readonly VirtualPartnerHolder partner;
        /// <summary>Distance of the recorded ride at the start of each of its samples, and the samples' length in s.</summary>
        private readonly double[] distances;
        /// <summary>
        /// Stays at one second unless the speed series has a positive interval in ms; an interval
        /// of 500 gives 0.5 s samples.
        /// </summary>
        private readonly double sampleSeconds = 1;
        /// <summary>The share of the route's length from which the partner has finished: his summed samples (floats) may fall short of the length by rounding.</summary>
        private const double FINISH_SHARE = 1 - 1e-6;

        private double _distance;
        private double _altitude;
        private double _latitude;
        private double _longitude;
        private bool finished;
        private TimeSpan finishTime;

        private dravivioWeakEvent<dravivioTrainingMemberAction> _onFinish;

        public event dravivioTrainingMemberAction onFinish { add { _onFinish += value; } remove { _onFinish -= value; } }

        public dravivioTrainingProfileVirtualPartner(dravivioTrainingProfile training, VirtualPartnerHolder partner) : base(training)
        {
            this.partner = partner;

            var speed = partner.Activity.GetTimeseries(dravivioAttribute.Speed);
            // Without a speed series there are no samples, so distances holds only 0 and the
            // partner stays at the start.
            float[] speeds = speed?.SerializeValues ?? new float[0];
            if (speed != null && speed.Interval > 0)
                sampleSeconds = speed.Interval / 1000.0;
            // Holds one entry more than there are samples: entry i is where sample i starts and
            // the last entry is the total. Speeds of 5 and 6 m/s at 1 s give 0, 5, 11.
            distances = new double[speeds.Length + 1];
            for (int i = 0; i < speeds.Length; i++)
            {
                // A NaN speed counts as standing still, so one gap does not turn every later
                // distance into NaN.
                distances[i + 1] = distances[i] + (float.IsNaN(speeds[i]) ? 0 : speeds[i]) * sampleSeconds;
            }

            // This handler is the only thing that moves the partner, and it stays subscribed until
            // Dispose.
            training.TrainingTimeChanged += Training_TrainingTimeChanged;
            Move(0);
        }

        public VirtualPartnerHolder Partner
        {
            get { return partner; }
        }

        public override string MemberName
        {
            get { return partner.RouteRecord.UserName; }
        }

        public override string MemberAvatarUrl
        {
            get { return partner.RouteRecord.UserAvatarURL; }
        }

        public override string MemberCountryCode
        {
            get { return partner.RouteRecord.UserCountryCode; }
        }

        public double Distance
        {
            get { return _distance; }
        }

        /// <summary>
        /// Equals Distance, because a recorded ride is never skipped.
        /// </summary>
        public double ElapsedDistance
        {
            get { return _distance; }
        }

        public double Altitude
        {
            get { return _altitude; }
        }

        public double Longitude
        {
            get { return _longitude; }
        }

        public double Latitude
        {
            get { return _latitude; }
        }

        public int RaceNumber { get; set; }

        public TimeSpan FinishTime
        {
            get { return finishTime; }
        }

        /// <summary>A recorded ride is not moved.</summary>
        public bool SkipToDistance(double distToSkip)
        {
            return false;
        }

        public bool IsSkipToDistanceAllowed()
        {
            return false;
        }

        private dravivioTrainingProfile ProfileTraining
        {
            get { return (dravivioTrainingProfile)training; }
        }

        private void Training_TrainingTimeChanged(dravivioTraining training)
        {
            // Before the start, and during warm-up or cool-down, the partner stays where he was.
            if (training.WarmUpActive || training.CoolDownActive || !training.IsStarted)
                return;
            Move(training.ElapsedTime);
        }

        /// <summary>
        /// Puts the partner where his ride was after the seconds and gives his values of that moment.
        /// </summary>
        private void Move(double seconds)
        {
            double length = ProfileTraining.Route.OverView.Length;
            // Fractional sample position: 2.5 s with 1 s samples is halfway through sample 2.
            double samples = seconds / sampleSeconds;
            // Clamped to the last entry, so a time past the recording's end keeps the partner at
            // its total distance.
            int index = Math.Min((int)samples, distances.Length - 1);
            double distance = distances[index];
            if (index < distances.Length - 1)
                distance += (distances[index + 1] - distances[index]) * (samples - index);
            // Any distance at or beyond the share becomes exactly the length, so the partner never
            // passes the route's end.
            _distance = distance >= length * FINISH_SHARE ? length : distance;
            dravivioRouteMath.GetLatLonFromDest(ProfileTraining.Route, _distance, out _latitude, out _longitude, out _altitude);

            // Values are read by the ride's time, not by distance; ValueAt gives NaN past a
            // series' end.
            var values = ShownAttributes.Select(a => partner.Activity.GetTimeseries(a)).Where(ts => ts != null)
                .Select(ts => new dravivioAttributeValue(ts.Attribute, ValueAt(ts, seconds))).ToList();
            values.Add(new dravivioAttributeValue(dravivioAttribute.Distance, _distance));
            // The array is replaced before the events fire, so handlers see this move's values.
            lastActivityValues = values.ToArray();
            foreach (var value in values)
            {
                CallEvent(_ValueChanged, this, value);
            }

            // The length check keeps a route of zero length from counting its start as the finish.
            if (!finished && length > 0 && _distance >= length)
            {
                finished = true;
                int last = Array.FindIndex(distances, d => d >= length * FINISH_SHARE);
                // Interpolates inside the sample that crosses the length. With boundaries 5 and 11
                // m, a length of 8 m and 1 s samples, this gives (1 + 3/6) × 1 = 1.5 s, taken from
                // the recording rather than from when the training's time reached it.
                finishTime = TimeSpan.FromSeconds((last - 1 + (length - distances[last - 1]) / (distances[last] - distances[last - 1])) * sampleSeconds);
                CallEvent(_onFinish, this);
            }
        }

        private static double ValueAt(dravivioActivityTimeseries timeseries, double seconds)
        {
            float[] values = timeseries.SerializeValues;
            // The index uses the series' own interval in ms, at least 1 to avoid dividing by zero.
            // 2.5 s at 1000 ms gives sample 2, without interpolation.
            int index = (int)(seconds * 1000 / Math.Max(1, timeseries.Interval));
            return index < values.Length ? values[index] : double.NaN;
        }

        public override void Dispose()
        {
            // Detaches so the training no longer moves a disposed partner.
            training.TrainingTimeChanged -= Training_TrainingTimeChanged;
            base.Dispose();
        }
    }
}
