/*
 * Adapts the general training view model to an FTP test by passing the local member and fixed
 * remaining arguments to the base constructor.
 */
using alroVel.Training.FTPTest;
using EvriNia.Workouts.Training;

namespace EvriNia.OtherRides.Training
{
    public class FtpTestViewModel : Workouts.Training.TrainingViewModel
    {
        public FtpTestViewModel(dravivioTrainingFTPTestLocalUser localTraining)
            : base(localTraining, null, true, false, null)
        {
        }
    }
}
