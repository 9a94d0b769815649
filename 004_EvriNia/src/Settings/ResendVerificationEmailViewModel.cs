/*
 * Backs the resend-verification control. Resend sets CanResend to false, then asks the users
 * manager, resolved from the Caliburn IoC container, to resend the email. On a
 * dravivioApiException it shows an error and sets CanResend back to true; on success it shows an
 * info message and leaves resending disabled.
 */
using alroVel.Api;
using alroVel.User;
using System;
using Caliburn.Micro;

namespace EvriNia.Settings
{
	public class ResendVerificationEmailViewModel : ViewModelBase
	{
		private readonly dravivioUsersManager _usersManager;

		private bool _canResend = true;
	    public bool CanResend
	    {
	        get { return _canResend; }
	        set
	        {
	            _canResend = value;
	            NotifyOfPropertyChange("CanResend");
	        }
	    }

		public ResendVerificationEmailViewModel()
		{
			_usersManager = IoC.Get<dravivioUsersManager>();
		}

		public async void Resend()
		{
			NotificationHide();
			CanResend = false;
			try
			{
				await _usersManager.ResendVerificationEmail();
			}
			catch (dravivioApiException)
			{
				NotificationError(Resources.errVerificationEmailSent + " " + Properties.Resources.errInternetTryAgain);

				CanResend = true;
				return;
			}

			NotificationInfo(Resources.txtVerificationEmailSent);
		}
	}
}
