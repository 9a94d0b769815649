/*
 * Mirrors the logged-in user's IsLimited flag into a bindable property. The user is fetched once
 * at construction. While the view model is loaded, it listens to the user's property changes and
 * copies the flag again whenever IsLimited changes, and it also makes an initial copy on load.
 * With no logged-in user the flag stays false.
 */
using Caliburn.Micro;
using alroVel.User;
using System.ComponentModel;

namespace EvriNia.User
{
    public class UserExcludedViewModel : ViewModelBase
    {

        private readonly dravivioUser _user;

        private bool _isLimited = false;

        public UserExcludedViewModel()
            : base()
        {
            _user = IoC.Get<dravivioUsersManager>().LoggedUser;
        }

        public bool IsLimited
        {
            get { return _isLimited; }
            set
            {
                _isLimited = value;
                NotifyOfPropertyChange(nameof(IsLimited));
            }
        }

        protected override void DoLoad()
        {
            base.DoLoad();
            if (_user != null)
            {
                // Subscribing before the first refresh means a change that lands in between is not
                // lost.
                _user.PropertyChanged += User_PropertyChanged;
                RefreshData();
            }
        }

        protected override void DoUnload()
        {
            base.DoUnload();
            if (_user != null)
            {
                _user.PropertyChanged -= User_PropertyChanged;
            }
        }

        private void User_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(dravivioUser.IsLimited))
            {
                RefreshData();
            }
        }

        private void RefreshData()
        {
            if (_user == null)
                return;

            IsLimited = _user.IsLimited;
        }
    }
}
