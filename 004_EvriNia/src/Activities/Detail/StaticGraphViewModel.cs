/*
 * Prepares an activity's recorded data for a static graph on top of the shared profile graph base.
 * The constructor picks the heart-rate fill opacity and the default maximum power from the
 * activity's training type. For video and Garmin workouts it also builds a workout profile when a
 * factory can be created. It then caps the time axis at the activity's duration. Series toggles
 * and the HasXData flags let the view hide unwanted or empty series, and DoLoad stops the
 * inherited timer.
 */
using alroVel;
using alroVel.Activity;
using alroVel.Training;
using OxyPlot;
using System;
using System.Linq;
using EvriNia.Controls.Graph;
using EvriNia.Routes.Training;

namespace EvriNia.Activities.Detail
{
    public class StaticGraphViewModel : ProfileGraphViewModelBase
    {
        private readonly Profile _profile;

        /// <summary>
        /// Set once in the constructor: 0.5 for the ride types and the default branch, 0 for video
        /// and Garmin workouts.
        /// </summary>
        private readonly double _heartFillOpacity;
        private readonly double _defaultMaxPower;
        private bool _showPower = true;
        private bool _showSpeed = true;
        private bool _showCadence = true;
        private bool _showHeart = true;
        private bool _showPedals = true;

        public Profile Profile
        {
            get { return _profile; }
        }

        public double HeartFillOpacity
        {
            get { return _heartFillOpacity; }
        }

        protected override double DefaultMaxPower
        {
            get { return _defaultMaxPower; }
        }

        /// <summary>
        /// True only when a profile was built, which happens only in the VideoTraining and
        /// GarminWorkout branch when the factory is non-null.
        /// </summary>
        public bool ShowProfile
        {
            get { return _profile != null; }
        }

        public bool ShowPower
        {
            get
            {
                return _showPower;
            }
            set
            {
                if (_showPower != value)
                {
                    _showPower = value;
                    NotifyOfPropertyChange(() => ShowPower);
                }
            }
        }

        public bool ShowSpeed
        {
            get
            {
                return _showSpeed;
            }
            set
            {
                if (_showSpeed != value)
                {
                    _showSpeed = value;
                    NotifyOfPropertyChange(() => ShowSpeed);
                }
            }
        }

        public bool ShowCadence
        {
            get
            {
                return _showCadence;
            }
            set
            {
                if (_showCadence != value)
                {
                    _showCadence = value;
                    NotifyOfPropertyChange(() => ShowCadence);
                }
            }
        }

        public bool ShowHeart
        {
            get
            {
                return _showHeart;
            }
            set
            {
                if (_showHeart != value)
                {
                    _showHeart = value;
                    NotifyOfPropertyChange(() => ShowHeart);
                }
            }
        }

        /// <summary>
        /// Unlike the other toggles, this setter always notifies, and it also re-raises
        /// HasPedalBalanceData so bindings check the pedal data again.
        /// </summary>
        public bool ShowPedalBalance
        {
            get { return _showPedals; }
            set
            {
                _showPedals = value;
                NotifyOfPropertyChange(() => ShowPedalBalance);
                NotifyOfPropertyChange(() => HasPedalBalanceData);
            }
        }

        /// <summary>
        /// Each HasXData flag calls Any() on its series every time it is read; no result is cached.
        /// </summary>
        public bool HasPowerData
        {
            get { return this.PowerData.Any(); }
        }

        public bool HasCadenceData
        {
            get { return this.CadenceData.Any(); }
        }

        public bool HasSpeedData
        {
            get { return this.SpeedData.Any(); }
        }

        public bool HasHeartRateData
        {
            get { return this.HeartData.Any(); }
        }

        public bool HasPedalBalanceData
        {
            get { return this.PedalBalanceData.Any(); }
        }

        public System.Collections.Generic.IEnumerable<DataPoint> PedalBalanceData
        {
            get { return ReadActivityData(dravivioAttribute.PedalBalance); }
        }

        public StaticGraphViewModel(dravivioActivity activity) : base(activity)
        {
            switch (activity.TrainingType)
            {
                case dravivioTrainingType.Virtual:
                case dravivioTrainingType.FreeRide:
                case dravivioTrainingType.RallyRide:
                case dravivioTrainingType.Zwift:
                    {
                        _heartFillOpacity = 0.5;
                        _defaultMaxPower = _ftpPower;
                    }
                    break;
                case dravivioTrainingType.VideoTraining:
                case dravivioTrainingType.GarminWorkout:
                    {
                        _heartFillOpacity = 0;

                        var profileFactory = ProfileFactory.CreateFromActivity(activity);
                        // Returning early here skips the time-axis limit below and leaves
                        // _defaultMaxPower at 0 and _profile null.
                        if (profileFactory == null)
                            return;
                        _profile = profileFactory.Build();

                        // Ramp workouts scale only to FTP; other workouts use the larger of FTP
                        // and the profile's MaxSize, so FTP 250 with MaxSize 320 gives 320.
                        if (_profile.WorkoutType == alroVel.Workout.dravivioWorkoutType.Ramp)
                            _defaultMaxPower = _ftpPower;
                        else
                            _defaultMaxPower = Math.Max(_ftpPower, _profile.MaxSize);
                    }
                    break;
                default:
                    _heartFillOpacity = 0.5;
                    _defaultMaxPower = _ftpPower;
                    break;
            }

            // Sets the time axis' absolute maximum to the activity's time-series duration.
            _time.SetAbsoluteMaximum(activity.TimeseriesDuration());
        }

        protected override void DoLoad()
        {
            base.DoLoad();
            // The inherited timer is stopped once base loading finishes, so no timer the base runs
            // keeps going on this static graph.
            _timer.Stop();
        }
    }
}
