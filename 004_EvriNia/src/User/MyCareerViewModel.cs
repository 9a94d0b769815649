/*
 * Backs the career page with the logged-in user, their age, a list of career task view models and
 * the user's completed challenges. On load it fills both lists from cached manager data,
 * subscribes to the dashboard and challenge managers' synchronization events and then starts a
 * dashboard sync. Each finished sync rebuilds the matching list, whatever its outcome. Unload
 * removes the handlers. The page can also open the user's career page on the web, a challenge's
 * detail and the account settings tab.
 */
using Caliburn.Micro;
using alroVel.Challenge;
using alroVel.Dashboard;
using alroVel.Synchronization;
using alroVel.User;
using System;
using System.Collections.Generic;
using System.Linq;
using EvriNia.Challenges;
using EvriNia.Helper;
using EvriNia.Main;
using EvriNia.Settings;

namespace EvriNia.User
{
    public class MyCareerViewModel : ViewModelBase
    {

        private readonly dravivioDashboard _dashboard;
        private IEnumerable<CareerTaskViewModel> _careerTasks;
        private IEnumerable<dravivioChallengeInfo> _challenges;

        private readonly dravivioChallengeManager _challengeManager;

        public MyCareerViewModel(dravivioUsersManager usersManager, dravivioDashboardManager dashboardManager, dravivioChallengeManager challengeManager)
        {
            _challengeManager = challengeManager;
            User = usersManager.LoggedUser;

            _dashboard = dashboardManager.Dashboard;

            // Age is the difference in years, lowered by one when this year's birthday is still
            // ahead: someone born in June and viewed in March twenty-four years later first gets
            // 24, then 23.
            var today = DateTime.Today;
            UserAge = today.Year - User.BirthDate.Year;
            if (User.BirthDate > today.AddYears(-UserAge))
                UserAge--;
        }

        public dravivioUser User { get; private set; }

        public int UserAge { get; private set; }

        public IEnumerable<CareerTaskViewModel> CareerTasks
        {
            get { return _careerTasks; }
            set
            {
                _careerTasks = value;
                NotifyOfPropertyChange(nameof(CareerTasks));
                // HasCareerTasks is computed from this list, so bindings to it are told to refresh
                // too.
                NotifyOfPropertyChange(() => HasCareerTasks);
            }
        }

        public IEnumerable<dravivioChallengeInfo> Challenges
        {
            get { return _challenges; }
            set
            {
                _challenges = value;
                NotifyOfPropertyChange(nameof(Challenges));
                NotifyOfPropertyChange(() => HasChallenges);
            }
        }

        public bool HasCareerTasks
        {
            get { return CareerTasks != null && CareerTasks.Count() > 0; }
        }

        public bool HasChallenges
        {
            get { return _challenges != null && _challenges.Any(); }
        }

        public void OpenCareerWeb()
        {
            var url = OpenUriHelper.GenerateUrlForCareerDetail(User.UserName);
            OpenUriHelper.Open(url);
        }

        public void ShowChallengeDetail(dravivioChallengeInfo challengeInfo)
        {
            ChallengeDetailStarter vm = new ChallengeDetailStarter();
            vm.Start(challengeInfo);
        }

        public UserExcludedViewModel UserExcluded { get; } = new UserExcludedViewModel();

        public void ShowUserAccount()
        {
            _messenger.PublishOnUIThread(new MainNavigateMessage(new SettingsView("tabAccount")));
        }

        protected override void DoLoad()
        {
            LoadCareerTasks();
            LoadChallenges();
            // The handlers are attached before Synchronize, so a sync that finishes quickly still
            // reloads the tasks.
            _dashboard.SynchronizationFinished += Dashboard_SynchronizationFinished;
            _challengeManager.SynchronizationFinished += ChallengeManager_SynchronizationFinished;
            _dashboard.Synchronize();
        }

        protected override void DoUnload()
        {
            _challengeManager.SynchronizationFinished -= ChallengeManager_SynchronizationFinished;
            _dashboard.SynchronizationFinished -= Dashboard_SynchronizationFinished;
        }

        private void LoadCareerTasks()
        {
            var dTasks = _dashboard.CareerTasks;
            // A missing or empty task list becomes null, which makes HasCareerTasks false.
            if (dTasks == null || dTasks.Count <= 0)
            {
                CareerTasks = null;
                return;
            }

            var unitSystem = User.UnitSystem;
            // Sorting on IsFinished puts unfinished tasks first, because false orders before true,
            // and ties are kept in Id order.
            CareerTasks = dTasks.OrderBy(t => t.IsFinished).ThenBy(t => t.Id).Select(t => new CareerTaskViewModel(t, unitSystem, _messenger)).ToList();
        }

        private void LoadChallenges()
        {
            var challenges = _challengeManager.ChallengeInfos;
            // Only completed challenges are listed, earliest DateTo first and then by title.
            Challenges = challenges.Where(c => c.IsCompleted).OrderBy(c => c.DateTo).ThenBy(c => c.Title).ToList();
        }

        /// <summary>
        /// The success flag is ignored, and the tasks are reloaded from whatever the dashboard now
        /// holds.
        /// </summary>
        private void Dashboard_SynchronizationFinished(dravivioISynchronizable syncObject, bool success)
        {
            LoadCareerTasks();
        }

        private void ChallengeManager_SynchronizationFinished(dravivioISynchronizable syncObject, bool success)
        {
            LoadChallenges();
        }
    }
}
