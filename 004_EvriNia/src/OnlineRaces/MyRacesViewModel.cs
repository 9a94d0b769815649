/*
 * Supplies the my-races list by keeping only the races in which the logged-in user's Id is
 * registered as a rider.
 */
using System.Collections.Generic;
using System.Linq;
using alroVel;
using alroVel.OnlineRace;
using alroVel.User;

namespace EvriNia.OnlineRaces
{
        public class MyRacesViewModel : OnlineRaceListViewModelBase
        {
               readonly dravivioUser _loggedUser;

                public MyRacesViewModel()
                {
                        // The user is captured once here. IsMyRace keeps using this user even if
                        // the backend's LoggedUser changes later, and it needs this value to be
                        // non-null.
                        _loggedUser = Caliburn.Micro.IoC.Get<dravivioApplicationBackend>().LoggedUser;
                }
                bool IsMyRace(dravivioOnlineRace race)
                {
                        return race.IsRiderRegistered(_loggedUser.Id);
                }

                protected override IEnumerable<dravivioOnlineRace> DoSelectRaces(dravivioOnlineRace[] allRaces)
                {
                        return allRaces.Where(IsMyRace);
                }
        }
}
