using alroVel.Activity;
using alroVel.Training.Member;
using alroVel.User;

namespace alroVel.Training.Freeride
{
    /// <summary>
    /// A rider of a free ride: the trainer holds the power or the slope he sets.
    /// </summary>
    public class dravivioTrainingFreerideLocalUser : dravivioTrainingLocalUser
    {
        public dravivioTrainingFreerideLocalUser(dravivioTrainingFreeride training, dravivioUser user, dravivioActivityManager activityManager)
            : base(training, user, activityManager)
        {
            ResistancePower = dravivioTraining.RECOVERY_WAT;
        }

        public dravivioTrainingFreeride FreerideTraining
        {
            get { return (dravivioTrainingFreeride)training; }
        }

        /// <summary>The power of the trainer in W.</summary>
        public float ResistancePower { get; set; }

        /// <summary>The slope of the trainer in % (in slope mode).</summary>
        public float ResistanceSlope { get; set; }

        protected override double GetCurrentSlope()
        {
            return FreerideTraining.SlopeMode ? ResistanceSlope : 0;
        }

        protected override void ControlResistance()
        {
            if (!training.IsStarted || training.IsFinished)
                base.ControlResistance();
            else if (FreerideTraining.SlopeMode)
                SetTrainerSlope(ResistanceSlope);
            else
                SetTrainerPower(ResistancePower);
        }
    }
}
