/*
 * Tracks the known users, which one is logged in, and the browser-based login flow. A subclass
 * picks the storage in SetupContainer, which the constructor calls before loading stored users.
 * WebBrowserUrlChanged completes login when a redirect URL carries a code: it exchanges the code,
 * merges or adds the user, then forces a sync whose outcome raises the success or failure event.
 * The logged user is stored by id and looked up in the collection on each read. It is the only
 * sub-object handed to synchronization.
 */
using System.Web;

namespace alroVel.User
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Threading.Tasks;
    using alroVel.Api;
    using alroVel.Device;
    using alroVel.Synchronization;
    using alroVel.User.Bike;
    using log4net;
    using Newtonsoft.Json.Linq;

    public abstract class dravivioUsersManager : dravivioSynchronizationContainer
    {
        public event GenericValueChangedAction<dravivioUser> LoggedUserChanged
        {
            add { _LoggedUserChanged += value; }
            remove { _LoggedUserChanged -= value; }
        }
        public event dravivioUser.dravivioUserAction UserAuthenticationSuccess
        {
            add { _UserAuthenticationSuccess += value; }
            remove { _UserAuthenticationSuccess -= value; }
        }
        public event EventHandler UserAuthenticationFailed
        {
            add { _UserAuthenticationFailed += value; }
            remove { _UserAuthenticationFailed -= value; }
        }

        public async void WebBrowserUrlChanged(Uri url)
        {
            NameValueCollection QS = HttpUtility.ParseQueryString(url.Query);
            // URLs without a code query parameter are ignored, so other navigations do nothing.
            if (QS["code"] != null)
            {
                string code = QS["code"];
                string remember = QS["remember_me"];
                // The hardware fingerprint and machine name are sent along with the code and the
                // remember_me value.
                var finish = new dravivioApiOperationFinishLogin(code, remember, dravivioHwFingerPrint.FingerPrint(), dravivioHwFingerPrint.MachineName());
                await finish.Start();
                if (!finish.Success)
                {
                    UserAuthenticationFail(finish.GetErrorEventArgs());
                    return;
                }

                var user = finish.Result;
                dravivioUser storedUser = this.GetUserById(user.Id);
                // A stored user is updated in place and given the new tokens and remember flag,
                // keeping the object other code may hold. A new user is added to the collection
                // instead.
                if (storedUser != null)
                {
                    storedUser.UpdateFromObject(user);
                    storedUser.OAuthTokenKey = user.OAuthTokenKey;
                    storedUser.OAuthTokenSecret = user.OAuthTokenSecret;
                    storedUser.RememberMe = finish.RememberUser;
                }
                else
                {
                    storedUser = user;
                    storedUser.RememberMe = finish.RememberUser;
                    this.users.Add(storedUser);
                }

                // Success is reported only after the forced synchronization finishes, and its
                // handler maps the result to the two authentication events.
                storedUser.SynchronizationFinished += this.User_SynchronizationFinished;
                storedUser.ForceSynchronize();
            }
        }
        private void User_SynchronizationFinished(dravivioISynchronizable syncObject, bool success)
        {
            if (success)
            {
                CallEvent(_UserAuthenticationSuccess, (dravivioUser)syncObject);
            }
            else
            {
                // A sync failure is reported with null event args, while the API failure path
                // passes the error details.
                this.CallEvent(this._UserAuthenticationFailed, this, null);
            }
        }
        private void UserAuthenticationFail(dravivioErrorEventArgs errorArgs)
        {
            this.CallEvent(this._UserAuthenticationFailed, this, errorArgs);
        }

        protected dravivioStorageManager<dravivioUser> storage;
        private dravivioCollectionNotificator<dravivioUser> users = new dravivioCollectionNotificator<dravivioUser>();
        /// <summary>
        /// int.MinValue means no user is logged in.
        /// </summary>
        int loggedUserId = int.MinValue;
        dravivioWeakEvent<GenericValueChangedAction<dravivioUser>> _LoggedUserChanged;
        dravivioWeakEvent<dravivioUser.dravivioUserAction> _UserAuthenticationSuccess;
        dravivioWeakEvent<EventHandler> _UserAuthenticationFailed;

        protected virtual void SetupContainer()
        {            
        }
        /// <summary>
        /// SetupContainer runs first because storage stays null until a subclass assigns it; this
        /// base version assigns nothing.
        /// </summary>
        public dravivioUsersManager()
        {
            SetupContainer();
            storage.LoadPersistantStorage(users);
        }

        public dravivioUser LoggedUser
        {
            get
            {
                // Looked up on each read, so removing the user from the collection makes this
                // null.
                return GetUserById(loggedUserId);
            }
            set
            {
                dravivioUser oldUser = LoggedUser;
                // Setting the same instance does nothing and raises no event.
                if (ReferenceEquals(oldUser, value))
                    return;
                if (value != null)
                {
                    loggedUserId = value.Id;
                }
                else
                {
                    loggedUserId = Int32.MinValue;
                }
                // The old user's device manager is disabled before the new one is enabled. The new
                // user is re-read by id, so a value not in the collection ends as null and only
                // the old user is disabled.
                oldUser?.SetDeviceManagerEnable(false);
                var newUser = LoggedUser;
                if (newUser != null)
                {
                    newUser.CheckZonesSettings();
                    newUser.SetDeviceManagerEnable(true);
                }

                // Raised with both old and new users, either of which may be null.
                this.CallEvent(this._LoggedUserChanged, oldUser, newUser);
            }
        }
        public dravivioUser[] Users
        {
            get
            {
                // Returns a snapshot array, so changing it does not change the collection.
                return users.ToArray();
            }
        }

        public dravivioUser GetUserById(int id)
        {
            return users.FirstOrDefault(usr => { return usr.Id == id; });
        }
        public void Logout()
        {
            LoggedUser = null;
        }

        /// <summary>
        /// Nothing is saved while no user is logged in.
        /// </summary>
        public override void Save()
        {
            if (LoggedUser != null)
            {
                base.Save();
            }
        }
        public void KeepUsers(IEnumerable<int> ids)
        {
            // Removes every user whose id is not in ids, so an empty ids removes all users.
            this.users.RemoveAll(u => !ids.Contains(u.Id));
        }

        public async Task ResendVerificationEmail()
        {
            // Throws when no user is logged in. After the call, an API error is thrown as an
            // exception.
            Preconditions.CheckNotNull(LoggedUser, "No LoggedUser");
            var op = new dravivioApiOperationPutUserVerifyEmailResend(LoggedUser);
            await op.Start();
            op.ThrowExceptionIfError();
        }
        public async Task ApplyVoucher(string voucher)
        {

            // Read once, so the same user is used for the voucher call and the later sync even if
            // the login changes in between.
            var user = LoggedUser;
            Preconditions.CheckNotNull(user, "No LoggedUser");
            var opVoucher = new Subscription.dravivioApiOperationVoucher(user, voucher, dravivioHwFingerPrint.FingerPrint());
            await opVoucher.Start();
            opVoucher.ThrowExceptionIfError();
            // Forces a sync so the user's data is refreshed after the voucher is applied.
            user.ForceSynchronize();
        }

        public override dravivioISynchronizable[] SubSyncObjects
        {
            get
            {
                // Only the logged user is synchronized, and the array holds null when no one is
                // logged in.
                return new dravivioISynchronizable[] { LoggedUser };
            }
        }
    }
}
