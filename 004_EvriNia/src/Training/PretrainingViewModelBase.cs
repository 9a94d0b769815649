/*
 * Base for pretraining view models. At construction it takes the logged-in user, the pretraining
 * checker and the trainer check view models from the Caliburn.Micro IoC container, and it exposes
 * the two view models for binding.
 */
using Caliburn.Micro;
using alroVel;
using alroVel.User;
using EvriNia.Settings.Bike;

namespace EvriNia.Training
{
    /// <summary>
    /// Base class for pretraining menu (left and right).
    /// </summary>
    public class PretrainingViewModelBase : SubscribedViewModelBase
    {
        protected readonly dravivioUser _user;

        public PretrainingViewModelBase()
        {
            _user = IoC.Get<dravivioUsersManager>().LoggedUser;
            PretrainingChecker = IoC.Get<PretrainingCheckerViewModel>();
            TrainerCheck = IoC.Get<TrainerCheckViewModel>();
        }

        public PretrainingCheckerViewModel PretrainingChecker { get; private set; }

        public TrainerCheckViewModel TrainerCheck { get; private set; }
    }
}
