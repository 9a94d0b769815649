/*
 * Presents the logged-in user's subscription and trial as bindable text and flags, and lets the
 * user open the purchase page or redeem a voucher. The user, subscription and trial are captured
 * from the users manager once, at construction. DoLoad attaches a PropertyChanged handler to the
 * subscription and fills the text properties through LoadSubscription. That handler reruns
 * LoadSubscription on every change until DoUnload detaches it. Static Create helpers turn
 * subscription and trial state into localized strings, and CreateMainWindowSubscriptionTitle is
 * public and needs no instance.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Windows.Media.TextFormatting;
using Caliburn.Micro;
using alroVel;
using alroVel.User;
using alroVel.User.Subscription;
using EvriNia.Helper;
using EvriNia.Main;
using EvriNia.Main.BackendErrors;
using EvriNia.Properties;
using Resources = EvriNia.Properties.Resources;

namespace EvriNia.Settings
{
    public class SubscriptionViewModel : ViewModelBase
    {
        private readonly dravivioUsersManager _usersManager;
        private readonly dravivioUser _user;

        private readonly dravivioUserSubscription _subscription;

        private readonly dravivioUserTrial _trial;
        private string _subscriptionStr;
        private string _subscriptionInfo;
        private bool _showSubscriptionInfoBuyPremium;
        private string _subscriptionExpireDays;
        private string _trialStr;

        private string _trialInfo;
        private string _trialExpireDays;
        private bool _isVerifyEmail;
        private string _voucher;

        /// <summary>
        /// Reads LoggedUser, then its Subscription, then its Trial, so the manager must already
        /// have a logged user with a subscription when this runs.
        /// </summary>
        public SubscriptionViewModel(dravivioUsersManager usersManager)
        {
            _usersManager = usersManager;
            _user = _usersManager.LoggedUser;
            _subscription = _user.Subscription;
            _trial = _subscription.Trial;
        }

        public dravivioUserSubscription Subscription => _subscription;

        /// <summary>
        /// Hidden only when the subscription type is None and the trial has not expired. For
        /// example, type None with an expired trial still shows the subscription section.
        /// </summary>
        public bool ShowSubscription => !(_subscription.Type == dravivioUserSubscriptionType.None && ShowTrial);

        public bool ShowTrial => !_trial.IsExpired;

        /// <summary>
        /// A BeginnerConvert trial shows the trial section but not its info text.
        /// </summary>
        public bool ShowTrialInfo => ShowTrial && !(_trial.Type == dravivioUserTrialType.BeginnerConvert);

        public bool ShowVoucher => !_subscription.IsValidPremium;

        public string SubscriptionStr
        {
            get => _subscriptionStr;
            set
            {
                // An equal value returns early, so no redundant change notification is raised; the
                // other text and flag setters follow the same pattern.
                if (_subscriptionStr == value) return;
                _subscriptionStr = value;
                NotifyOfPropertyChange();
            }
        }

        public string SubscriptionInfo
        {
            get => _subscriptionInfo;
            set
            {
                if (_subscriptionInfo == value) return;
                _subscriptionInfo = value;
                NotifyOfPropertyChange();
            }
        }

        public bool ShowSubscriptionInfoBuyPremium
        {
            get => _showSubscriptionInfoBuyPremium;
            set
            {
                if (_showSubscriptionInfoBuyPremium == value) return;
                _showSubscriptionInfoBuyPremium = value;
                NotifyOfPropertyChange();
            }
        }

        public string SubscriptionExpireDays
        {
            get => _subscriptionExpireDays;
            set
            {
                if (_subscriptionExpireDays == value) return;
                _subscriptionExpireDays = value;
                NotifyOfPropertyChange();
            }
        }

        public string TrialStr
        {
            get => _trialStr;
            set
            {
                if (_trialStr == value) return;
                _trialStr = value;
                NotifyOfPropertyChange();
            }
        }

        public string TrialInfo
        {
            get => _trialInfo;
            set
            {
                if (_trialInfo == value) return;
                _trialInfo = value;
                NotifyOfPropertyChange();
            }
        }

        public string TrialExpireDays
        {
            get => _trialExpireDays;
            set
            {
                if (_trialExpireDays == value) return;
                _trialExpireDays = value;
                NotifyOfPropertyChange();
            }
        }

        public bool IsVerifyEmail
        {
            get => _isVerifyEmail;
            set
            {
                if (_isVerifyEmail == value) return;
                _isVerifyEmail = value;
                NotifyOfPropertyChange();
            }
        }

        public string Voucher
        {
            get => _voucher;
            // Unlike the other setters, this one notifies even when the value is unchanged.
            set {
                _voucher = value;
                NotifyOfPropertyChange();
            }
        }

        public void OpenSubscription()
        {
            OpenUriHelper.Open(OpenUriHelper.GenerateUrlForBuyOrExtendLicence(_user.UserName));
        }

        public async void ApplyVoucher()
        {
	        // Clears any visible notification and shows the main progress indicator before
	        // awaiting the backend.
	        NotificationHide();
	        _messenger.PublishOnUIThread(MainProgressMessage.Show);
			try
			{
				await _usersManager.ApplyVoucher(_voucher);
			}
			catch (alroVelException e)
			{
				// errVoucherFailed is passed to Translate as the fallback text. Returning here
				// leaves the entered voucher in place.
				NotificationError(BackendErrors.Translate(e, Resources.errVoucherFailed));
				return;
			}
			finally
			{
				// Runs on every exit path, including the handled error, so the progress indicator
				// is hidden again.
				_messenger.PublishOnUIThread(MainProgressMessage.Hide);
			}

			// The voucher is cleared only after a successful apply.
			Voucher = null;
        }

        public static string CreateMainWindowSubscriptionTitle(dravivioUserSubscription subscription)
        {
            if (subscription == null) return null;

            dravivioUserTrial trial = subscription.Trial;
            // && binds tighter than ||, so the test is IsValidPremium, or a VerifiedEmail trial
            // together with subscription type None. Either case titles with the trial type; any
            // other case uses the subscription status text.
            if (trial.IsValidPremium || (trial.Type == dravivioUserTrialType.VerifiedEmail) && (subscription.Type == dravivioUserSubscriptionType.None))
            {
                return trial.Type.ToHumanString();
            }

            return CreateSubscriptionStatus(subscription);
        }

        protected override void DoLoad()
        {
            base.DoLoad();

            // The handler is attached before the first load and removed in DoUnload, so
            // subscription changes reach this view model only while it is loaded.
            _subscription.PropertyChanged += Subscription_PropertyChanged;
            LoadSubscription();
        }

        protected override void DoUnload()
        {
            base.DoUnload();

            _subscription.PropertyChanged -= Subscription_PropertyChanged;
        }

        private void LoadSubscription()
        {
            // Text properties are refreshed only for the sections that are currently visible.
            if (ShowSubscription)
            {
                SubscriptionStr = CreateSubscriptionStatus(_subscription);
                SubscriptionExpireDays = CreateSubscriptionExpireDays(_subscription);
                SubscriptionInfo = CreateSubscriptionInfo(_subscription);
                ShowSubscriptionInfoBuyPremium = !_subscription.Type.IsPremium();
            }

            if (ShowTrial)
            {
                // Reads the trial from the subscription again rather than using the cached _trial.
                dravivioUserTrial trial = _subscription.Trial;
                TrialStr = trial.Type.ToHumanString();
                TrialExpireDays = CreateTrialExpireDays(_subscription);
                TrialInfo = CreateTrialInfo(trial);
                IsVerifyEmail = trial.Type == dravivioUserTrialType.VerifiedEmail;
            }

            // The Show* properties are computed and have no setters, so their change notifications
            // must be raised here by name.
            NotifyOfPropertyChange(nameof(ShowSubscription));
            NotifyOfPropertyChange(nameof(ShowTrial));
            NotifyOfPropertyChange(nameof(ShowTrialInfo));
            NotifyOfPropertyChange(nameof(ShowVoucher));
        }

        private static string CreateSubscriptionStatus(dravivioUserSubscription subscription)
        {
            if (subscription == null) return null;

            string status = subscription.Type.ToHumanString();

            // Expired is checked first, so an expired subscription gets only the expired suffix
            // even if it is also invalid; the result is the type text, a space, then
            // txtSubscriptionExpired.
            if (subscription.IsExpired)
            {
                status = $"{status} {Resources.txtSubscriptionExpired}";
            }
            else if (!subscription.IsValid)
            {
                status = $"{status} {Resources.txtSubscriptionInvalid}";
            }

            return status;
        }

        private static string CreateSubscriptionExpireDays(dravivioUserSubscription subscription)
        {
            if (subscription == null) return null;
            // Non-expirable types and invalid subscriptions get no remaining-days text.
            if (!subscription.Type.IsExpirable() || !subscription.IsValid) return null;

            int days = subscription.RemainingDays;
            // Exactly 1 day uses the singular text. Every other count, including 0, is inserted
            // into afterDays; for example, 5 fills the format with 5.
            if (days == 1) return Properties.Resources.after1Day;
            return string.Format(Properties.Resources.afterDays, days);
        }

        private static string CreateSubscriptionInfo(dravivioUserSubscription subscription)
        {
            if (subscription == null) return null;

            // The subscribe prompt appears for type None or an expired subscription; otherwise
            // there is no info text.
            return subscription.Type == dravivioUserSubscriptionType.None || subscription.IsExpired
                ? Resources.txtSubscriptionSubscribe
                : null;
        }

        private static string CreateTrialExpireDays(dravivioUserSubscription subscription)
        {
            if (subscription == null) return null;
            dravivioUserTrial trial = subscription.Trial;
            // Same rule as for the subscription: a non-expirable or invalid trial gets no
            // remaining-days text.
            if (!trial.Type.IsExpirable() || !trial.IsValid) return null;

            int days = trial.RemainingDays;
            if (days == 1) return Properties.Resources.after1Day;
            return string.Format(Properties.Resources.afterDays, days);
        }

        private static string CreateTrialInfo(dravivioUserTrial trial)
        {
            if (trial == null) return null;

            dravivioUserTrialType type = trial.Type;
            // Only Beginner and VerifiedEmail trials have info text; all other trial types return
            // null.
            if (type == dravivioUserTrialType.Beginner) return Resources.txtTrialFirstRide;
            if (type == dravivioUserTrialType.VerifiedEmail) return Resources.txtTrialVerifyEmail;
            return null;
        }

        /// <summary>
        /// A change to any property, whatever its name, reloads every text and flag and also
        /// notifies Subscription so bindings to it refresh.
        /// </summary>
        private void Subscription_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            LoadSubscription();
            NotifyOfPropertyChange(nameof(Subscription));
        }
    }
}
