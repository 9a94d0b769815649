using System;
using alroVel.Activity;
using alroVel.Training.Workout;
using alroVel.User;

namespace alroVel.Training.FTPTest
{
    /// <summary>
    /// A rider of the FTP test: his power over the test's 20 minutes gives the test's result, kept with the activity.
    /// </summary>
    public class dravivioTrainingFTPTestLocalUser : dravivioTrainingWorkoutLocalUser
    {
        private double testSeconds;
        private double testWork;

        public dravivioTrainingFTPTestLocalUser(dravivioTrainingFTPTest training, dravivioUser user, dravivioActivityManager activityManager)
            : base(training, user, activityManager)
        {
        }

        public dravivioTrainingFTPTest FTPTest
        {
            get { return (dravivioTrainingFTPTest)training; }
        }

        protected override void Ride(double seconds)
        {
            base.Ride(seconds);
            if (!training.IsStarted || !FTPTest.IsTestSegment(WorkoutTraining.CurrentSegment))
                return;
            var power = GetLastActivityValueByAttribute(dravivioAttribute.Power);
            testSeconds += seconds;
            testWork += power != null && power.IsValid ? power.Value * seconds : 0;
        }

        /// <summary>
        /// The new FTP: the share of the test's average power; valid when the rider rode all the test's minutes.
        /// </summary>
        public dravivioActivityFTPResult GetResult()
        {
            return new dravivioActivityFTPResult
            {
                Success = testSeconds >= dravivioTrainingFTPTest.TEST_DURATION - 1,
                NewValue = testSeconds > 0 ? (int)Math.Round(testWork / testSeconds * dravivioTrainingFTPTest.FTP_OF_TEST_POWER) : 0
            };
        }

        protected override void training_TrainingFinished(dravivioTraining training)
        {
            if (mainActivity != null)
                mainActivity.FTPResult = GetResult();
            base.training_TrainingFinished(training);
        }
    }
}
