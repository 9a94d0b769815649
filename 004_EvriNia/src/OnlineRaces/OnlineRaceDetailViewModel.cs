/*
 * Drives the detail panel for one online race. It works out which single action the user may take
 * (register, unregister, enter or view results), performs registration and unregistration through
 * the race manager, and navigates to the pre-training screen when the race can be entered. DoLoad
 * hooks the race's PropertyChanged event, starts the countdown and starts a refresher that reloads
 * the race every minute; DoUnload undoes all three. Whenever the race raises a change for Update,
 * LoadRaceData re-reads the user's rider entry, recomputes the GuiState and refreshes every bound
 * property.
 */
using alroVel;
using alroVel.Route;
using System;
using System.Windows;
using Caliburn.Micro;
using EvriNia.Helper;
using EvriNia.Main;
using EvriNia.Main.BackendErrors;
using EvriNia.User;
using alroVel.User;
using alroVel.OnlineRace;
using EvriNia.Training;

namespace EvriNia.OnlineRaces
{
  public class OnlineRaceDetailViewModel:SubscribedViewModelBase
  {
      /// <summary>
      /// Each Show* property below tests for one value, so the view shows one primary action at a
      /// time.
      /// </summary>
      enum GuiState
      {
          Register, Unregister, EnterRace, ShowResults
      }
      private readonly dravivioOnlineRaceManager _manager;
      private readonly dravivioUser user;
      private readonly dravivioOnlineRace race;
      private readonly TrainerCheckViewModel trainerCheck;
      /// <summary>
      /// The logged user's entry in the race, or null when not registered. It is re-read in the
      /// constructor and on every LoadRaceData, so Registered and ShowPassword follow the latest
      /// race data.
      /// </summary>
      private dravivioOnlineRider riderUser;
      /// <summary>
      /// Defaults to Register, the first enum value, until LoadRaceData runs in DoLoad.
      /// </summary>
      private GuiState guiState;
      /// <summary>
      /// Cleared after every registration attempt, and by CheckRegistrationPassword when the race
      /// needs none or when it is empty.
      /// </summary>
      private string password;
      private OnlineRaceRefresher raceRefresher;
      public OnlineRaceDetailViewModel(dravivioOnlineRace race)
      {
          _manager = IoC.Get<dravivioOnlineRaceManager>();
          user = IoC.Get<dravivioApplicationBackend>().LoggedUser;
          trainerCheck = IoC.Get<TrainerCheckViewModel>();
          this.race = race;
          riderUser = this.race.GetRiderById(user.Id);
          // The countdown and the refresher are only created here; they start in DoLoad and stop
          // in DoUnload.
          CountDown = new OnlineRaceCountDown(this.race, user.Id);
          raceRefresher = new OnlineRaceRefresher(race.Id);
      }

      public dravivioUser LoggedUser => user;

      public dravivioOnlineRace Race => race;

      public dravivioRouteOverview Route => race.Route;

      public OnlineRaceCountDown CountDown { get; }

      public string Password
      {
          get { return password; }
          set
          {
              if (password == value)
                  return;
              password = value;
              NotifyOfPropertyChange(nameof(Password));
          }
      }

      public bool ShowEnterRace => guiState == GuiState.EnterRace; 

      public bool ShowRegister => guiState == GuiState.Register;
      
      public bool ShowUnregister => guiState == GuiState.Unregister;

      public bool ShowResults => guiState == GuiState.ShowResults;

      /// <summary>
      /// For example, a registered user in the Unregister state never sees the password box, and
      /// neither does anyone on a race without a password.
      /// </summary>
      public bool ShowPassword => race.PasswordRequired && riderUser == null && 
                                  (guiState == GuiState.EnterRace || 
                                   guiState == GuiState.Register);
      
      public bool Registered => riderUser != null;

      public bool RegistrationClosed => race.IsFinished();

      /// <summary>
      /// Relies on the order of the status enum: Running and any status declared after it close
      /// unregistration, as does a finished race.
      /// </summary>
      public bool UnregistrationClosed => race.IsFinished() || race.Status >= dravivioOnlineRaceStatus.Running;

      protected override void DoLoad()
      {
          base.DoLoad();
          // Subscribed before the first load and before the refresher starts, so updates from the
          // first refresh reach Race_PropertyChanged.
          race.PropertyChanged += Race_PropertyChanged;
          CountDown.Start();
          LoadRaceData();
          raceRefresher.Start(TimeSpan.FromMinutes(1));
      }

      protected override void DoUnload()
      {
          CountDown.Stop();
          raceRefresher.Stop();
          // Detached so the race stops calling into an unloaded view model.
          race.PropertyChanged -= Race_PropertyChanged;
          base.DoUnload();
      }

      public void ViewMore()
      {
          OpenUriHelper.Open(OpenUriHelper.GenerateUrlForOnlineRaceDetail(user.UserName, race.Id));
      }

      /// <summary>
      /// Flow: hide this view model's notifications, stop if the user is excluded, wait for the
      /// refresher, and enter the race when already registered and the race is entering or running.
      /// Otherwise check the password, register, refresh, then either enter or warn about the
      /// trainer.
      /// </summary>
      public async void RegisterOrEnter()
      {
          _messenger.PublishOnUIThread(NotificationMessage.Hide(this, true));
          if (!new UserExcludedRegistrationChecker().CheckRegistration())
              return;
          // Waiting first means riderUser and the race status come from the latest data before the
          // branch below is chosen.
          await MainProgressHelper.WaitForTask(raceRefresher.WaitForRefreshAsync(), false);
          if (riderUser != null)
          {
              if (race.IsEnteringOrRunning())
              {
                  EnterRace();
                  return;
              }
              // Execution continues after the log into the password check and registration.
              dravivioLogger.GetLogger(this).Error("User already registered");
          }

          // For a protected race with an empty password, this stops without a message; the user
          // types the password into the box that ShowPassword reveals.
          if (!CheckRegistrationPassword())
              return;

          _messenger.PublishOnUIThread(MainProgressMessage.Show);
          try
          {
              await _manager.RegisterToRace(race.Id, Password);
              // Refreshes at once, so the new registration reaches the view without waiting for
              // the one-minute tick.
              await raceRefresher.RefreshOnceAsync();
          }
          catch (alroVelException ex) when (ex.Error?.Key == "api4059")
          {
              // Specific backend error keys get their own translated text; any other
              // alroVelException falls through to the generic handler below.
              NotificationError(Sydenor.Translations.OnlineRaces.api4059Error);
              return;
          }
          catch (alroVelException ex) when (ex.Error?.Key == "api4060")
          {
              NotificationError(Sydenor.Translations.OnlineRaces.api4060Error);
              return;
          }
          catch (alroVelException ex) when (ex.Error?.Key == "api4087")
          {
              NotificationError(Sydenor.Translations.OnlineRaces.api4087Error);
              return;
          }
          catch (alroVelException ex) when (ex.Error?.Key == "api4090")
          {
              NotificationError(Sydenor.Translations.OnlineRaces.api4090Error);
              return;
          }
          catch (alroVelException ex)
          {
              // Translates the backend error, using errRegistration as the fallback text.
              NotificationError(BackendErrors.Translate(ex, Resources.errRegistration));
              return;
          }
          finally
          {
              // Runs on success and on every error return, so each attempt needs the password
              // typed again and the progress indicator never stays visible.
              Password = null;
              _messenger.PublishOnUIThread(MainProgressMessage.Hide);
          }

          // A race that is already entering or running is entered right after a successful
          // registration.
          if (race.IsEnteringOrRunning())
          {
              EnterRace();
              return;
          }

          // For a race not yet open, a mismatch between the trainer and the race's device filter
          // only warns, and only when trainer warnings are enabled; PretrainingViewModel blocks on
          // the same check at start.
          if (trainerCheck.ShowTrainerWarning() && 
              !dravivioOnlineRaceDeviceFilterHelper.CheckTrainer(user.DeviceManager.Trainer, race.DeviceFilter))
          {
              NotificationWarn(Sydenor.Translations.OnlineRaces.deviceFilterNotSmartTrainerError);
          }
      }

      /// <summary>
      /// Mirrors registration: shows progress, unregisters, then refreshes once. Errors become
      /// notifications, and the finally block hides the progress indicator in every case.
      /// </summary>
      public async void Unregister()
      {
          _messenger.PublishOnUIThread(NotificationMessage.Hide(this, true));

          _messenger.PublishOnUIThread(MainProgressMessage.Show);
          try
          {
              await _manager.UnregisterFromRace(race.Id);
              await raceRefresher.RefreshOnceAsync();
          }
          catch (alroVelException ex) when (ex.Error?.Key == "api4060")
          {
              NotificationError(Sydenor.Translations.OnlineRaces.api4060Error);
          }
          catch (alroVelException ex)
          {
              NotificationError(BackendErrors.Translate(ex, Resources.errUnregistration));
          }
          finally
          {
              _messenger.PublishOnUIThread(MainProgressMessage.Hide);
          }
      }
      
      
      /// <summary>
      /// PretrainingViewModel rejects a race without a route, so the refresher's download error is
      /// shown here instead of navigating.
      /// </summary>
      private void EnterRace()
      {
          if (race.Route == null)
          {
              NotificationError(raceRefresher.GetDownloadError());
              return;
          }
          _messenger.PublishOnUIThread(new MainNavigateMessage(new PretrainingView(race)));
      }
      
      /// <summary>
      /// Scheduled gives Register or Unregister depending on registration. Entering or Running
      /// gives ShowResults for a rider who has finished and EnterRace otherwise. Finished always
      /// gives ShowResults, and any other status keeps the previous state.
      /// </summary>
      private void LoadRaceData()
      {
          riderUser = race.GetRiderById(user.Id);

          switch (race.Status)
          {
              case dravivioOnlineRaceStatus.Scheduled:
                  if (riderUser == null)
                  {
                      guiState = GuiState.Register;
                  }
                  else
                  {
                      guiState = GuiState.Unregister;
                  }

                  break;
              case dravivioOnlineRaceStatus.Entering:
              case dravivioOnlineRaceStatus.Running:
                  if (riderUser != null && riderUser.IsFinished())
                  {
                      guiState = GuiState.ShowResults;
                  }
                  else
                  {
                      guiState = GuiState.EnterRace;
                  }
                  break;
              case dravivioOnlineRaceStatus.Finished:
                  guiState = GuiState.ShowResults;
                  break;
          }
          // Raises change notifications for all properties, so every Show* flag and Registered
          // follow the new state.
          Refresh();
      }
      
      private bool CheckRegistrationPassword()
      {
          if (!race.PasswordRequired)
          {
              Password = null;
              return true;
          }

          if (string.IsNullOrEmpty(Password))
          {
              Password = null;
              return false;
          }

          return true;
      }

      private void Race_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
      {
          if (e.PropertyName == nameof(dravivioOnlineRace.Update))
          {
              CountDown.RefreshText();
              LoadRaceData();
          }
          else if (e.PropertyName == nameof(dravivioOnlineRace.Route))
          {
              // Route forwards to race.Route, so it has to be re-announced when the race's route
              // changes.
              NotifyOfPropertyChange(nameof(Route));
          }
      }
  }
}
