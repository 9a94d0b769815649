/*
 * Drives the pre-training right bar for one route. SetData stores the route and, for routes that
 * are not local, looks up ongoing challenges that contain it, preferring one the user has signed
 * up for. Being signed up switches the start button text and makes StartTraining ask for
 * confirmation first. StartRace and StartTraining both publish a StartRouteTrainingRequest on the
 * UI thread through the base class messenger, with true for a race and false for training.
 */
using System.Linq;
using Caliburn.Micro;
using alroVel.Challenge;
using alroVel.Route;
using EvriNia.Challenges;
using EvriNia.Controls;
using EvriNia.Routes.Messages;
using EvriNia.Training;
using EvriNia.User;

namespace EvriNia.Routes.PreTraining
{
    public class PretrainingRightBarViewModel : PretrainingRightBarViewModelBase
    {
        private readonly dravivioChallengeManager _challengeManager;
        private readonly DialogService _dialogService;
        private dravivioRouteOverview _route;
        private bool _challengeRegistered;
        private dravivioChallengeInfo _challenge;

        public UserExcludedViewModel UserExcluded { get; } = new UserExcludedViewModel();

        public PretrainingRightBarViewModel(dravivioChallengeManager challengeManager,
            DialogService dialogService)
        {
            _challengeManager = challengeManager;
            _dialogService = dialogService;
        }

        public dravivioRouteOverview Route
        {
            get => _route;

            private set
            {
                _route = value;
                NotifyOfPropertyChange(nameof(Route));
            }
        }

        /// <summary>
        /// Reads the field directly; the ChallengeRegistered setter raises the change for this
        /// text.
        /// </summary>
        public string StartRaceText => _challengeRegistered ? Resources.btnStartChallenge : Resources.btnStartRace;

        public dravivioChallengeInfo Challenge
        {
            get => _challenge;

            private set
            {
                _challenge = value;
                NotifyOfPropertyChange(nameof(Challenge));
                // ChallengeInfoText is derived from the challenge, so it is re-announced whenever
                // the challenge changes.
                NotifyOfPropertyChange(() => ChallengeInfoText);
            }
        }

        /// <summary>
        /// Null when no challenge is set; otherwise the challenge title is formatted into the
        /// resource text.
        /// </summary>
        public string ChallengeInfoText => _challenge != null ? string.Format(Resources.txtRouteInChallenge, _challenge.Title) : null;

        private bool ChallengeRegistered
        {
            get => _challengeRegistered;

            set
            {
                if (_challengeRegistered == value)
                {
                    return;
                }
                _challengeRegistered = value;
                NotifyOfPropertyChange(() => StartRaceText);
            }
        }

        public void StartRace()
        {
            _messenger.PublishOnUIThread(new StartRouteTrainingRequest(true));
        }

        public void StartTraining()
        {
            // When signed up for a challenge, the user must confirm in a yes/no dialog that quotes
            // the challenge title; answering no cancels the start.
            if (ChallengeRegistered &&
                !_dialogService.ShowYesNoDialog(Resources.txtRouteInChallenge + " " + Challenge.Title +
                ". " +
                Resources.txtRouteInMyChallengeTraining, Resources.txtRouteInMyChallengeTrainingTitle))
            {
                return;
            }
            _messenger.PublishOnUIThread(new StartRouteTrainingRequest(false));
        }

        public void ViewChallenge()
        {
            var challengeDetailStarter = new ChallengeDetailStarter();
            challengeDetailStarter.Start(Challenge);
        }

        internal void SetData(dravivioRouteOverview route)
        {
            Route = route;
            // Local routes skip the lookup, leaving Challenge and ChallengeRegistered as they
            // were.
            if (route.IsLocal)
            {
                return;
            }

            // A challenge matches when it is ongoing and any of its segments uses this route's ID.
            var allChallenges = _challengeManager.ChallengeInfos
                                                  .Where(c => c.Ongoing && c.Segments.Any(s => s.RouteId == route.ID))
                                                  .ToArray();
            // If several matching challenges are signed, the first one in the manager's order
            // wins.
            var signedChallenges = allChallenges.FirstOrDefault(c => c.IsSigned);
            if (signedChallenges != null)
            {
                ChallengeRegistered = true;
                Challenge = signedChallenges;
            }
            else
            {
                ChallengeRegistered = false;
                // Without a signed challenge, the matching one with the latest DateTo is shown, or
                // null when none matches.
                Challenge = allChallenges.OrderByDescending(c => c.DateTo).FirstOrDefault();
            }
        }
    }
}
