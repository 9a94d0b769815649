/*
 * Base for the pretraining right-bar view models. The constructor takes the shared calibration
 * button view model and the logged-in user from the Caliburn.Micro IoC container, so both are set
 * before any subclass code runs.
 */
using Caliburn.Micro;
using alroVel;
using alroVel.User;
using EvriNia.Settings.Bike;

namespace EvriNia.Training
{
    public class PretrainingRightBarViewModelBase : SubscribedViewModelBase
    {
        private readonly CalibrationButtonViewModel _calibrationButton;

        protected readonly dravivioUser _user;

        public PretrainingRightBarViewModelBase()
        {
            _calibrationButton = IoC.Get<CalibrationButtonViewModel>();
            _user = IoC.Get<dravivioUsersManager>().LoggedUser;
        }

        public CalibrationButtonViewModel CalibrationButton => _calibrationButton;
    }

}
