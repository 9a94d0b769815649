/*
 * Feeds one local training member's live data into a set of panel view models for display. The
 * constructor creates the panels, reads the member's user and whether its trainer supports
 * gearing, and subscribes to the member's value, training-time and remote-control events. Dispose
 * removes those subscriptions again. Each value event updates the panel matching its attribute,
 * and each training-time change refreshes ride time, maxima, averages, TSS and IF from the
 * member's activity. Remote left and right buttons either shift gears or change the resistance
 * offset by 5.
 */
using System;

using alroVel;
using alroVel.Activity;
using alroVel.Device;
using alroVel.Training.Member;
using alroVel.Training.Workout;
using alroVel.User;
using alroVel.User.Bike;
using alroVel.Workout;

using EvriNia.Controls;
using EvriNia.Training;
using EvriNia.Training.CurrentDataPanel;

namespace EvriNia.Workouts.Training
{
    public class RealPartner : IDisposable
    {
        private readonly dravivioTrainingWorkoutLocalUser partner;
        /// <summary>
        /// Read once in the constructor, so later changes to the trainer's gearing support are not
        /// seen.
        /// </summary>
        private readonly bool supportGearing;

        private CurrentPowerViewModel _power;
        private CurrentCadenceViewModel _cadence;
        private CurrentHeartRateViewModel _heartRate;
        private CurrentDistanceWorkViewModel _distanceWork;
        private CurrentRideTimeViewModel _rideTime;
        private LoadControlViewModel _loadControl;
        private CurrentSegmentWorkoutViewModel _segmentWorkout;
        
        /// <summary>
        /// Set only through ResistanceControlDisconnectPanel, whose setter binds the panel to the
        /// partner.
        /// </summary>
        private ResistanceControlDisconnectControlViewModel _resistanceControlDisconnectPanel;

        /// <summary>
        /// workoutType becomes the load type, which decides the unit GetLoad converts power into
        /// and whether remote buttons shift gears.
        /// </summary>
        public RealPartner(dravivioTrainingWorkoutLocalUser partner, dravivioWorkoutType workoutType)
        {
            this.partner = partner;
            User = partner.User;
            // Dereferences DeviceManager.Trainer, so the user must have a trainer at construction.
            supportGearing = User.DeviceManager.Trainer.SupportGearing;

            _distanceWork = new CurrentDistanceWorkViewModel();
            _power = new CurrentPowerViewModel();
            _cadence = new CurrentCadenceViewModel();
            _heartRate = new CurrentHeartRateViewModel();
            _rideTime = new CurrentRideTimeViewModel();
            _loadControl = new LoadControlViewModel(true);
            _segmentWorkout = new CurrentSegmentWorkoutViewModel();
            _loadControl.LoadType = workoutType;

            // Subscribing here means the partner holds a reference to this instance until Dispose
            // unsubscribes.
            RegisterPartnerEvents();
        }

        /// <summary>
        /// User
        /// </summary>
        public dravivioUser User { get; private set; }

        public CurrentPowerViewModel Power { get { return _power; } }

        public CurrentCadenceViewModel Cadence { get { return _cadence; } }

        public CurrentHeartRateViewModel HeartRate { get { return _heartRate; } }

        public CurrentDistanceWorkViewModel DistanceWork { get { return _distanceWork; } }

        public CurrentRideTimeViewModel RideTime { get { return _rideTime; } }

        public LoadControlViewModel LoadControl { get { return _loadControl; } }

        public CurrentSegmentWorkoutViewModel SegmentWorkout { get { return _segmentWorkout; } }

        public ResistanceControlDisconnectControlViewModel ResistanceControlDisconnectPanel
        {
            get
            {
                return _resistanceControlDisconnectPanel;
            }
            set
            {
                // A new instance is bound to the partner through SetMember; assigning the instance
                // already held does nothing.
                if (_resistanceControlDisconnectPanel != value)
                {
                    _resistanceControlDisconnectPanel = value;
                    _resistanceControlDisconnectPanel.SetMember(partner);
                }
            }
        }

        private void RegisterPartnerEvents()
        {
            partner.ValueChanged += partner_ValueChanged;
            partner.WorkoutTraining.TrainingTimeChanged += WorkoutTraining_TrainingTimeChanged;
            partner.RemoteControlAction += Partner_RemoteControlAction;
        }

        /// <summary>
        /// Must remove exactly the three handlers added in RegisterPartnerEvents.
        /// </summary>
        private void UnRegisterPartnerEvents()
        {
            partner.ValueChanged -= partner_ValueChanged;
            partner.WorkoutTraining.TrainingTimeChanged -= WorkoutTraining_TrainingTimeChanged;
            partner.RemoteControlAction -= Partner_RemoteControlAction;
        }

        /// <summary>
        /// Runs on every training-time change. It refreshes the summary panels and then overwrites
        /// Work from the activity statistic when one exists.
        /// </summary>
        private void WorkoutTraining_TrainingTimeChanged(alroVel.Training.dravivioTraining training)
        {
            SetViewByActivity(partner.Activity);
            if (partner.Activity.Statistic != null)
            {
                // Work is also set by Work value events, so whichever update comes last is
                // displayed.
                _distanceWork.Work = partner.Activity.Statistic.Work; //virtual value
            }
        }

        /// <summary>
        /// Actions other than Left and Right are ignored.
        /// </summary>
        private void Partner_RemoteControlAction(dravivioTrainingLocalUser member, RemoteControlActionType action)
        {
            switch (action)
            {
                case RemoteControlActionType.Left:
                    OnRemoteLeft();
                    break;
                case RemoteControlActionType.Right:
                    OnRemoteRight();
                    break;
            }
        }
        /// <summary>
        /// In a Slope workout on a trainer with gearing this shifts down; otherwise the resistance
        /// offset drops by 5, for example from 10 to 5.
        /// </summary>
        private void OnRemoteLeft()
        {
            if (supportGearing && _loadControl.LoadType == dravivioWorkoutType.Slope)
            {
                User.Bike.Gears.GearDown();
            }
            else
            {
                ChangeLoad(-5);
            }
        }
        /// <summary>
        /// Mirror of OnRemoteLeft: gear up in Slope with gearing, otherwise offset +5.
        /// </summary>
        private void OnRemoteRight()
        {
            if (supportGearing && _loadControl.LoadType == dravivioWorkoutType.Slope)
            {
                User.Bike.Gears.GearUp();
            }
            else
            {
                ChangeLoad(5);
            }
        }

        private void partner_ValueChanged(dravivioITrainingMember member, dravivioAttributeValue val)
        {
            SetByAttributeValue(val);
        }

        private void SetByAttributeValue(dravivioAttributeValue attributeValue)
        {
            if (attributeValue == null)
            {
                throw new ArgumentNullException("attributeValue");
            }

            // The payload is shown on the panels even when it is not valid; isValid only guards
            // the FTP percentage and the target load.
            double payload = attributeValue.GetValidValue();
            bool isValid = dravivioAttributeValue.IsValidValue(payload);

            switch (attributeValue.Attribute)
            {
                case dravivioAttribute.HeartRate:
                    {
                        _heartRate.SetCurentValue(payload);
                        _heartRate.Zone.Update(partner.GetCurrentZone(attributeValue));
                        break;
                    }
                case dravivioAttribute.Cadence:
                    {
                        _cadence.SetCurentValue(payload);
                        break;
                    }
                case dravivioAttribute.Power:
                    {
                        _power.SetCurentValue(payload);
                        _power.Zone.Update(partner.GetCurrentZone(attributeValue));
                        if (isValid)
                        {
                            // Percent of the user's FTP from the raw Value. For example, 250 W
                            // with an FTP of 200 gives 125.
                            _power.FTP = attributeValue.Value / partner.User.FTP * 100;
                        }
                        // The payload is converted to the workout's load unit, so the same 300 W
                        // reads 300, 4 W/kg or 120 %FTP depending on LoadType.
                        _loadControl.YourLoad = GetLoad(payload);
                        break;
                    }
                case dravivioAttribute.Target:
                    {
                        if (isValid)
                        {
                            // The displayed target has the partner's current resistance offset
                            // removed. For example, a target of 210 with offset 10 shows 200.
                            _loadControl.TargetLoad = attributeValue.Value - partner.ResistanceOffset;
                        }
                        break;
                    }
                case dravivioAttribute.Distance:
                    {
                        // Metres to kilometres, for example 12500 becomes 12.5.
                        _distanceWork.Distance = payload / 1000.0;//m -> km
                        break;
                    }
                case dravivioAttribute.Work:
                    {
                        _distanceWork.Work = payload;
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// Public entry point for load changes, also used by the remote buttons with ±5.
        /// </summary>
        public void ChangeLoad(float offset)
        {
            partner.ChangeResistanceOffset(offset);
            // Reads back the partner's resulting offset instead of adding offset locally, so the
            // panel shows whatever the partner applied.
            _loadControl.TargetOffset = partner.ResistanceOffset;
        }

        /// <summary>
        /// Throws on a null activity; it is called with partner.Activity on each training-time
        /// change.
        /// </summary>
        private void SetViewByActivity(dravivioActivity activity)
        {
            if (activity == null)
            {
                throw new ArgumentNullException("activity");
            }

            // ElapsedTime is treated as seconds, for example 90 gives 1:30.
            _rideTime.Current = TimeSpan.FromSeconds(partner.WorkoutTraining.ElapsedTime);//seconds

            _power.Max = activity.GetMaxValue(dravivioAttribute.Power);
            _power.Avg = activity.GetAverageValue(dravivioAttribute.Power);
            _cadence.Max = activity.GetMaxValue(dravivioAttribute.Cadence);
            _cadence.Avg = activity.GetAverageValue(dravivioAttribute.Cadence);
            _heartRate.Max = activity.GetMaxValue(dravivioAttribute.HeartRate);
            _heartRate.Avg = activity.GetAverageValue(dravivioAttribute.HeartRate);

            //Statistics            
            var stat = activity.Statistic;
            // With no statistic yet, TSS and IF are reset to 0 rather than keeping stale values.
            if (stat == null)
            {
                _rideTime.TSS = 0;
                _rideTime.IF = 0;
                return;
            }

            _rideTime.TSS = stat.TSS;
            _rideTime.IF = stat.IF;
        }

        /// <summary>
        /// Converts a power payload into the unit of the current load type; Power and Slope keep
        /// watts.
        /// </summary>
        private double GetLoad(double value)
        {
            switch (_loadControl.LoadType)
            {
                case dravivioWorkoutType.Power:
                case dravivioWorkoutType.Slope:
                    return value;
                // For example, 300 W for a 75 kg user gives 4 W/kg.
                case dravivioWorkoutType.PowerWeight:
                    return value / User.Weight;//W/kg
                // For example, 300 W with an FTP of 250 gives 120.
                case dravivioWorkoutType.FTP:
                    return value / User.FTP * 100;//%FTP
                // Any other load type, such as All, throws, which aborts the Power branch of
                // SetByAttributeValue.
                default:
                    throw new NotImplementedException(_loadControl.LoadType.ToString());
            }
        }

        /// <summary>
        /// Copies both times straight to the segment panel without checks.
        /// </summary>
        public void UpdateSegmentWorkout(TimeSpan segment, TimeSpan workout)
        {
            _segmentWorkout.Segment = segment;
            _segmentWorkout.Workout = workout;
        }

        #region IDisposable Members

        /// <summary>
        /// Only unsubscribes the partner events; the panel view models are left as they are.
        /// </summary>
        public void Dispose()
        {
            UnRegisterPartnerEvents();
        }

        #endregion
    }
}
