using System;
using alroVel.Training.Member;
using alroVel.Training.Workout;
using alroVel.Workout;

namespace alroVel.Training.FTPTest
{
    /// <summary>
    /// The FTP test: a workout of a warm-up, 20 minutes as hard as the rider can hold and a cool-down, its efforts
    /// set for the rider's target FTP. The 20 minutes' average power estimates the FTP.
    /// </summary>
    public class dravivioTrainingFTPTest : dravivioTrainingWorkout
    {
        public const int TEST_DURATION = 20 * 60;

        /// <summary>The share of the test's average power that is the new FTP (the average must be 5 % above it).</summary>
        public const float FTP_OF_TEST_POWER = 0.95f;

        private const float EASY_PART = 0.5f;
        private const int TEST_SEGMENT_ID = 1;

        public dravivioTrainingFTPTest(int ftp, TimeSpan warmUpDuration, TimeSpan coolDownDuration) : base(null)
        {
            TargetFTP = ftp;
            var workout = new dravivioWorkout { Name = "FTP Test", Type = dravivioWorkoutType.Power };
            if (warmUpDuration > TimeSpan.Zero)
                workout.Segments.Add(new dravivioWorkoutSegment { Duration = (float)warmUpDuration.TotalSeconds, Value = ftp * EASY_PART, Text = "Warm up" });
            workout.Segments.Add(new dravivioWorkoutSegment { ID = TEST_SEGMENT_ID, Duration = TEST_DURATION, Value = ftp / FTP_OF_TEST_POWER, Text = "FTP Test" });
            if (coolDownDuration > TimeSpan.Zero)
                workout.Segments.Add(new dravivioWorkoutSegment { Duration = (float)coolDownDuration.TotalSeconds, Value = ftp * EASY_PART, Text = "Cool down" });
            InitializeFromWorkout(workout);
        }

        public int TargetFTP { get; private set; }

        /// <summary>The 20 minutes (also when the rider changed their load, which splits the segment).</summary>
        public bool IsTestSegment(dravivioWorkoutSegment segment)
        {
            return segment.ID == TEST_SEGMENT_ID;
        }

        public override bool AddMember(dravivioTrainingMember member)
        {
            if (!(member is dravivioTrainingFTPTestLocalUser))
            {
                throw new InvalidOperationException("FTP test member has to be dravivioTrainingFTPTestLocalUser class");
            }
            return base.AddMember(member);
        }

        public override dravivioTrainingType TrainingType
        {
            get { return dravivioTrainingType.FTPTest; }
        }
    }
}
