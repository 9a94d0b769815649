/*
 * Exposes the profile training's view mode as two mutually exclusive flags, MapActive and
 * VideoActive, for the view switch. It listens to the training model's property changes and writes
 * the mode back when a switch button activates map or video. SetProfileTraining must be called
 * before ActivateVideo or ActivateMap, because both use the stored model.
 */
using System.ComponentModel;
using EvriNia.Training;

namespace EvriNia.Routes.Training
{
    public class ViewSwitchViewModel : ViewModelBase
    {
        private bool _mapActive;

        public bool MapActive
        {
            get { return _mapActive; }
            // Change notification is raised only on a real change, and for both properties,
            // because VideoActive is derived from MapActive.
            set
            {
                if (_mapActive == value)
                {
                    return;
                }

                _mapActive = value;
                NotifyOfPropertyChange(() => MapActive);
                NotifyOfPropertyChange(() => VideoActive);
            }
        }
        public bool VideoActive { get { return !MapActive; } }

        private ProfileTrainingViewModel profileTrainingViewModel;

        public void SetProfileTraining(ProfileTrainingViewModel profileTrainingViewModel)
        {
            this.profileTrainingViewModel = profileTrainingViewModel;
            profileTrainingViewModel.PropertyChanged += ProfileTrainingViewModel_PropertyChanged;

            RefreshByTraining();
        }

        public void ActivateVideo()
        {
            this.profileTrainingViewModel.ViewMode = TrainingViewMode.Video;
        }

        public void ActivateMap()
        {
            this.profileTrainingViewModel.ViewMode = TrainingViewMode.Map;
        }

        private void ProfileTrainingViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(profileTrainingViewModel.ViewMode))
            {
                RefreshByTraining();
            }
        }

        private void RefreshByTraining()
        {
            // Any mode other than Map counts as video active.
            this.MapActive = this.profileTrainingViewModel.ViewMode == TrainingViewMode.Map;
        }
    }
}
