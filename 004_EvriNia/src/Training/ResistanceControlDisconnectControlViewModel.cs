/*
 * Shows a per-member indicator while a training member's resistance control is disconnected.
 * SetMember binds the member and copies its name, avatar and current state, then a PropertyChanged
 * handler keeps Visible in step until DoUnload detaches it.
 */
using System;
using System.ComponentModel;
using alroVel;
using alroVel.Training.Member;

namespace EvriNia.Training
{

	public class ResistanceControlDisconnectControlViewModel : ViewModelBase
	{
		private bool _visible;
		private dravivioTrainingLocalUser _user;

		protected override void DoLoad()
		{
			base.DoLoad();

		}

		protected override void DoUnload()
		{
			if (_user != null)
			{
				_user.PropertyChanged -= User_PropertyChanged;
			}
			base.DoUnload();
		}

		public ResistanceControlDisconnectControlViewModel()
		{
		}

		public void SetMember(dravivioTrainingLocalUser user)
		{
			// Binding the same member again returns early, so the handler is not attached twice
			// for it.
			if (_user == user) return;
			_user = user;
			// Change tracking is hooked only when the member has a trainer; otherwise Visible
			// keeps the value read below.
			if (_user.User.DeviceManager.Trainer != null)
			{
				_user.PropertyChanged += User_PropertyChanged;                
			}
			Visible = _user.ResistanceControlDisconnected;
			AvatarURL = new Uri(_user.User.AvatarURL);
			UserName = _user.User.UserName;
		}

		public string UserName { get; private set; }

		public Uri AvatarURL { get; private set; }

		public bool Visible {
			get => _visible;
			set {
				_visible = value;
				NotifyOfPropertyChange(nameof(Visible));
			}
		}

		private void User_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
			if (e.PropertyName == nameof(dravivioTrainingLocalUser.ResistanceControlDisconnected))
			{
				Visible = _user.ResistanceControlDisconnected;
			}
		}
	}

}
