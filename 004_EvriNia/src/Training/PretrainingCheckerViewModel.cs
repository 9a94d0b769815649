using System.Threading.Tasks;
using alroVel.User;
using alroVel.User.Subscription;

namespace EvriNia.Training
{
    /// <summary>
    /// Checks before a ride starts that the rider's subscription allows it: premium content needs a premium
    /// subscription or trial. The reason it does not is shown on the pre-training page.
    /// </summary>
    public class PretrainingCheckerViewModel : ViewModelBase
    {
        private readonly dravivioUser _user;
        private string _message;

        public PretrainingCheckerViewModel(dravivioUsersManager usersManager)
        {
            // The logged user is read once here; a later login change is not seen.
            _user = usersManager.LoggedUser;
        }

        /// <summary>The ride's content is premium.</summary>
        public bool Premium { get; set; }

        /// <summary>
        /// Set true to leave the check to an explicit Check call.
        /// </summary>
        public bool SkipCheckOnLoad { get; set; }

        public string Message
        {
            get { return _message; }
            private set
            {
                _message = value;
                NotifyOfPropertyChange();
            }
        }

        /// <returns>True when the ride can start; else the reason is shown (also as an error unless silent).</returns>
        public Task<bool> Check(bool silent)
        {
            Message = GetError();
            // The message is stored even when silent, so the page shows the reason without an
            // error notification.
            if (Message != null && !silent)
                NotificationError(Message);
            // Completes at once; no asynchronous work is done.
            return Task.FromResult(Message == null);
        }

        protected override void DoLoad()
        {
            base.DoLoad();
            if (!SkipCheckOnLoad)
                Check(true);
        }

        private string GetError()
        {
            dravivioUserSubscription subscription = _user.Subscription;
            // Either a valid premium subscription or a valid premium trial is enough. Non-premium
            // content always passes.
            if (Premium && !subscription.IsValidPremium && !subscription.Trial.IsValidPremium)
                return Resources.errSubscriptionPremiumRequired;
            return null;
        }
    }
}
