/*
 * Menu view model that forwards pause and stop to a training view model. SetData must be called
 * before PauseTraining or StopTraining, because both use Training.
 */
using Caliburn.Micro;

namespace EvriNia.Routes.Training
{
	public class TrainingMenuViewModel : PropertyChangedBase
	{
		ProfileTrainingViewModel _training;
		public ProfileTrainingViewModel Training
		{
			get { return _training; }
            private set
			{
				_training = value;
				NotifyOfPropertyChange("Training");
			}
		}

		public void SetData(ProfileTrainingViewModel training)
		{
			Training = training;
		}

        public void PauseTraining()
        {
            Training.Pause();
        }

        public void StopTraining()
        {
            Training.Stop();
        }
	}
}
