/*
 * Right-bar view model that exposes the user-exclusion state and lets a user who is not excluded
 * open the web page for creating an online race. The user is captured once, at construction.
 */
using Caliburn.Micro;
using alroVel;
using alroVel.User;
using EvriNia.Helper;
using EvriNia.User;

namespace EvriNia.OnlineRaces
{
  
  public class OnlineRacesRightBarViewModel:PropertyChangedBase
  {
    private dravivioUser _user;
    
    public UserExcludedViewModel UserExcluded { get; } = new UserExcludedViewModel();

    public OnlineRacesRightBarViewModel(dravivioUsersManager usersManager)
    {
      _user = usersManager.LoggedUser;
    }

      public void CreateOnlineRace()
      {
          if(!new UserExcludedRegistrationChecker().CheckRegistration())
              return;

          OpenUriHelper.Open(OpenUriHelper.GenerateUrlForCreateOnlineRace(_user.UserName));
      }
  }
}
