/*
 * Lists the users known to the users manager as display items and signs in as the one chosen.
 * Users is filled again on each load by mapping the manager's users. Login looks the user up again
 * by the item's Id and passes it to LoginAction, which the owner has to set beforehand.
 */
using System;
using System.Linq;
using AutoMapper;
using alroVel.User;
using EvriNia.Container;

namespace EvriNia.Login
{
    /// <summary>
    /// The users who have signed in on this computer; choosing one signs in as that user (<see cref="LoginAction"/>).
    /// </summary>
    public class UsersOnMachineViewModel : ViewModelBase
    {
        private readonly dravivioUsersManager _usersManager;
        private UsersOnMachineItem[] _users = new UsersOnMachineItem[0];

        public UsersOnMachineViewModel(dravivioUsersManager usersManager)
        {
            _usersManager = usersManager;
        }

        public Action<dravivioUser> LoginAction { get; set; }

        public UsersOnMachineItem[] Users
        {
            get { return _users; }
            private set
            {
                _users = value;
                NotifyOfPropertyChange(nameof(Users));
            }
        }

        public void Login(UsersOnMachineItem item)
        {
            // A user who is no longer found by that Id is skipped without any message.
            dravivioUser user = _usersManager.GetUserById(item.Id);
            if (user != null)
                LoginAction?.Invoke(user);
        }

        protected override void DoLoad()
        {
            base.DoLoad();
            Users = _usersManager.Users.Select(AutoMapperConfig.Mapper.Map<dravivioUser, UsersOnMachineItem>).ToArray();
        }
    }
}
