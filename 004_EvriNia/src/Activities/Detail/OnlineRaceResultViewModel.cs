/*
 * Keeps a race id and the user logged in at construction. ViewMore builds a race-detail URL from
 * that user's name and the id, then opens it.
 */
using alroVel.User;
using Caliburn.Micro;
using EvriNia.Helper;

namespace EvriNia.Activities.Detail
{
    public class OnlineRaceResultViewModel : PropertyChangedBase
    {
        private readonly dravivioUser user;
        private readonly int raceId;

        public OnlineRaceResultViewModel(int raceId)
        {
            user = IoC.Get<dravivioUsersManager>().LoggedUser;
            this.raceId = raceId;
        }

        public void ViewMore()
        {
            OpenUriHelper.Open(OpenUriHelper.GenerateUrlForOnlineRaceDetail(user.UserName, raceId));
        }
    }
}
