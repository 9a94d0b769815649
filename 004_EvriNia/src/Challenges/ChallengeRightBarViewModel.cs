using System.Threading.Tasks;
using Caliburn.Micro;
using alroVel.Challenge;

namespace EvriNia.Challenges
{
    /// <summary>
    /// The right bar of a challenge's detail: the registration to the challenge and the invitations of the user's friends.
    /// </summary>
    public class ChallengeRightBarViewModel : ViewModelBase
    {
        private readonly dravivioChallengeManager _manager;
        private dravivioChallengeFriendInfo[] _friends;

        public ChallengeRightBarViewModel(dravivioChallengeInfo challenge)
        {
            Challenge = challenge;
            _manager = IoC.Get<dravivioChallengeManager>();
        }

        public dravivioChallengeInfo Challenge { get; private set; }

        /// <summary>
        /// Registration is offered only while the user is unsigned and the challenge is not
        /// finished.
        /// </summary>
        public bool CanRegister
        {
            get { return !Challenge.IsSigned && Challenge.Status != dravivioChallengeStatus.finished; }
        }

        public bool IsSigned
        {
            get { return Challenge.IsSigned; }
        }

        public dravivioChallengeFriendInfo[] Friends
        {
            get { return _friends; }
            private set
            {
                _friends = value;
                NotifyOfPropertyChange(nameof(Friends));
            }
        }

        protected override void DoLoad()
        {
            base.DoLoad();
            _manager.ChallengeDownloadFinished += Manager_ChallengeDownloadFinished;
            // Seeds Friends from the cached challenge. When none is cached, null is passed and
            // ignored, so Friends waits for a download of this id.
            Manager_ChallengeDownloadFinished(_manager.GetChallengeByID(Challenge.ID));
        }

        protected override void DoUnload()
        {
            _manager.ChallengeDownloadFinished -= Manager_ChallengeDownloadFinished;
            base.DoUnload();
        }

        public async Task Register()
        {
            if (!await _manager.RegisterToChallenge(Challenge))
            {
                NotificationError(Resources.txtChallengeRegistrationError);
                return;
            }
            // Both flags are re-read only after a successful registration. A failure leaves them
            // as they were.
            NotifyOfPropertyChange(nameof(CanRegister));
            NotifyOfPropertyChange(nameof(IsSigned));
        }

        public async Task Invite(dravivioChallengeFriendInfo friend)
        {
            if (!await _manager.SendChallengeInvitation(Challenge.ID, friend))
            {
                NotificationError(Resources.txtInvitationError);
                return;
            }
            // A shallow copy gives the binding a new array reference, so the list is rebuilt with
            // the same friend objects.
            Friends = (dravivioChallengeFriendInfo[])Friends.Clone();
        }

        private void Manager_ChallengeDownloadFinished(dravivioChallenge challenge)
        {
            // The download event covers all challenges, so only this challenge's friends are
            // taken.
            if (challenge != null && challenge.Id == Challenge.ID)
            {
                Friends = challenge.Friends;
            }
        }
    }
}
