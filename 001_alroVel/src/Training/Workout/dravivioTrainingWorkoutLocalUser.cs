using alroVel.Activity;
using alroVel.Device;
using alroVel.Training.Member;
using alroVel.User;
using alroVel.Workout;

namespace alroVel.Training.Workout
{
    /// <summary>
    /// A rider of this computer on a workout: the trainer gets the target of the workout's segment being ridden
    /// (and the rider's offset to it), each segment is a lap of the activity.
    /// </summary>
    public class dravivioTrainingWorkoutLocalUser : dravivioTrainingLocalUser
    {
        private dravivioWorkoutSegment lapSegment;

        public dravivioTrainingWorkoutLocalUser(dravivioTrainingWorkout training, dravivioUser user, dravivioActivityManager activityManager)
            : base(training, user, activityManager)
        {
        }

        public dravivioTrainingWorkout WorkoutTraining
        {
            get { return (dravivioTrainingWorkout)training; }
        }

        /// <summary>What the rider adds to the segments' target, in the workout's unit.</summary>
        public float ResistanceOffset { get; private set; }

        public void ChangeResistanceOffset(float offset)
        {
            ResistanceOffset += offset;
        }

        /// <summary>
        /// The target of the segment being ridden with the rider's offset, in the workout's unit.
        /// </summary>
        public float Target
        {
            get { return WorkoutTraining.CurrentSegment.Value + ResistanceOffset; }
        }

        /// <summary>
        /// The target as power in W (0 for a workout of slopes).
        /// </summary>
        public float TargetPower
        {
            get
            {
                switch (WorkoutTraining.Workout.Type)
                {
                    case dravivioWorkoutType.PowerWeight:
                        return Target * User.Weight;
                    case dravivioWorkoutType.FTP:
                        return Target * User.FTP / 100f;
                    case dravivioWorkoutType.Slope:
                        return 0;
                    default:
                        return Target;
                }
            }
        }

        public override float GetHotCalibrationResumePower()
        {
            return WorkoutTraining.Workout.Type == dravivioWorkoutType.Slope ? base.GetHotCalibrationResumePower() : TargetPower;
        }

        protected override string GetActivityName()
        {
            return WorkoutTraining.Workout.Name;
        }

        protected override void InitActivity(dravivioActivity activity)
        {
            activity.IntervalId = WorkoutTraining.Workout.Id;
        }

        private bool IsRidingSegments
        {
            get { return training.IsStarted && !training.IsFinished && !training.WarmUpActive && !training.CoolDownActive; }
        }

        protected override void TrainingChanged()
        {
            base.TrainingChanged();
            if (!IsRidingSegments)
                return;
            var segment = WorkoutTraining.CurrentSegment;
            if (lapSegment != segment)
            {
                if (lapSegment != null)
                    CreateLap();
                lapSegment = segment;
            }
            SetValue(new dravivioDeviceAttributeValue(null, dravivioAttribute.Target, Target));
        }

        protected override void ControlResistance()
        {
            if (!IsRidingSegments)
                base.ControlResistance();
            else if (WorkoutTraining.Workout.Type == dravivioWorkoutType.Slope)
                SetTrainerSlope(Target);
            else
                SetTrainerPower(TargetPower);
        }
    }
}
