using alroVel.User;

namespace alroVel.Api
{
	/// <summary>
	/// Published when the server refuses the user's access token: the user has to sign in again.
	/// </summary>
	public class dravivioApiOAuthFailedMessage
	{
		/// <summary>
		/// User is the one whose token the server refused with 401.
		/// </summary>
		public dravivioApiOAuthFailedMessage(dravivioUser user)
		{
			User = user;
		}

		public dravivioUser User { get; private set; }
	}
}
