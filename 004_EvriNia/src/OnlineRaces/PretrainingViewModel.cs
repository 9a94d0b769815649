/*
 * Runs the pre-training screen of an online race and starts the AR race session. Construction
 * requires a race with a route and prepares the route view model and the countdown. DoLoad starts
 * an AR file refresh, the multiplayer server info download and the countdown. A
 * StartOnlineRaceMessage runs a chain of checks covering the system, fresh race data, race and
 * rider state, trainer, route download and sync, video, AR file and server info; any failure stops
 * the chain. Only when all pass does an AROnlineRaceTraining start, and when it exits, the server
 * info is downloaded again.
 */
using Caliburn.Micro;
using alroVel;
using alroVel.Activity;
using alroVel.OnlineRace;
using alroVel.Route;
using alroVel.Synchronization;
using System;
using System.Reflection;
using System.Threading.Tasks;
using EvriNia.AR;
using EvriNia.Helper;
using EvriNia.Main;
using EvriNia.Main.BackendErrors;
using EvriNia.Routes;
using EvriNia.Routes.PreTraining;
using EvriNia.Training;

namespace EvriNia.OnlineRaces
{
  public class PretrainingViewModel:PretrainingViewModelBase, ICanGoBack, IHandle<StartOnlineRaceMessage>
  {
    private readonly dravivioOnlineRaceManager _manager;
    private readonly dravivioActivityManager _activityManager;
    private readonly dravivioApplicationBackend _appBackend;
    private readonly RouteService _routeService;
    private readonly ServerTimeService _serverTimeService;
    private readonly MultiplayerServerInfoDownloader serverInfoDownloader;
    private readonly OnlineRaceRefresher raceRefresher;
    private readonly PretrainingRouteViewModel _pretrainingRouteViewModel;
    private readonly OnlineRaceCountDown _countDown;
    private static readonly log4net.ILog log = dravivioLogger.GetLogger(MethodInfo.GetCurrentMethod());
    
    private dravivioOnlineRace race;
    private dravivioRouteOverview route;
    /// <summary>
    /// The running session, or null when none runs; cleared on exit and when StartAR throws a
    /// VTException.
    /// </summary>
    private AROnlineRaceTraining arTraining;

    public PretrainingViewModel(dravivioOnlineRace race)
    {
        Preconditions.CheckArgumentNotNull(race, nameof(race));
        // The detail view checks for a route before navigating here, so a null route fails at
        // construction.
        Preconditions.CheckArgument(race.Route != null, "race has no Route");

        this.race = race;
        _manager = IoC.Get<dravivioOnlineRaceManager>();
        _activityManager = IoC.Get<dravivioActivityManager>();
        _appBackend = IoC.Get<dravivioApplicationBackend>();
        _routeService = IoC.Get<RouteService>();
        _serverTimeService = IoC.Get<ServerTimeService>();
        serverInfoDownloader = IoC.Get<MultiplayerServerInfoDownloader>();
        raceRefresher = new OnlineRaceRefresher(race.Id);
        route = race.Route;

        PretrainingChecker.Premium = route.Premium;
        _pretrainingRouteViewModel = new PretrainingRouteViewModel(TrainerCheck, route, true);
        _countDown = new OnlineRaceCountDown(this.race, _user.Id);
    }

    public dravivioOnlineRace Race => race;

    public dravivioRouteOverview Route => route;
    
    public GoBackAction GoBackAction { get; set; }

    public PretrainingRouteViewModel PretrainingRouteViewModel => _pretrainingRouteViewModel;
    
    public OnlineRaceCountDown CountDown => _countDown;

    public void GoBack()
    {
      GoBackAction.GoBack();
    }

    protected override void DoLoad()
    {
        base.DoLoad();
        StartRefreshArFile();
        // Started on load so the result can be ready by the time Handle awaits it through
        // GetResult.
        StartServerInfoDownload();
        _countDown.Start();
    }

    protected override void DoUnload()
    {
        _countDown.Stop();
        base.DoUnload();
    }

    public async void Handle(StartOnlineRaceMessage message)
    {
        NotificationHide();

        if (!new ARSystemChecker().Check())
            return;
 
        // Reloads the race, so the finished and rider checks below see current data; a failed
        // refresh shows the refresher's download error.
        if (!await RefreshRace()) 
            return;

        if (race.IsFinished())
        {
          NotificationError(Resources.txtRaceEnded);
          return;
        }

        dravivioOnlineRider userInRace = race.GetRiderById(_user.Id);
        if (userInRace == null)
        {
          NotificationError("User is not registered.");
          return;
        }

        if (userInRace.IsFinished())
        {
          NotificationError(Resources.txtYouHaveFinished);
          return;
        }

        if (!await PretrainingChecker.Check(false))
        {
          return;
        }

        if (!TrainerCheck.CheckTrainer())
        {
          return;
        }

        if (!dravivioOnlineRaceDeviceFilterHelper.CheckTrainer(_user.DeviceManager.Trainer, race.DeviceFilter))
        {
            NotificationError(Sydenor.Translations.OnlineRaces.deviceFilterNotSmartTrainerError); 
            return;
        }

        var fullRoute = await _routeService.GetOrDownloadRoute(route.ID);
        if (fullRoute == null)
        {
          return;
        }

        // A route whose last synchronization is more than one hour old has its timestamp cleared
        // before the sync below.
        if (fullRoute.LastSynchronizationTimestampOlder(TimeSpan.FromHours(1)))
          fullRoute.ClearLastSynchronizationTimestamp();

        if (!await _routeService.SynchronizeRoute(fullRoute,0))
        {
            return;
        }

        if (!_pretrainingRouteViewModel.CheckDownloadedVideoCompatibility(true))
            return;


        if (route.IsAR)
        {
          if (await _routeService.GetOrDownloadARFile(route) == null)
          {
            NotificationError(Sydenor.Translations.Routes.arFileDownloadError + " " + EvriNia.Properties.Resources.errInternetTryAgain);
            return;
          }
        }

        var serverInfo = await serverInfoDownloader.GetResult();
        // Null and invalid server info are handled alike: logged as a warning and reported to the
        // user.
        if (serverInfo == null || !serverInfo.IsValid())
        {
          log.Warn("Failed to download multiplayer server info.");
          NotificationError(Sydenor.Translations.General.serverContactFailed + " " + EvriNia.Properties.Resources.errInternetTryAgain);
          return;
        }

        log.Info($"Onlinerace training init: race: {race.Id}, video: {_pretrainingRouteViewModel.VideoTypeSelection}");

        arTraining = new AROnlineRaceTraining(serverInfo, _user, race, fullRoute, 
                                                _pretrainingRouteViewModel.VideoTypeSelection);
        // Exited resets the session and starts a new server info download for the next start.
        arTraining.Exited += ArTraining_Exited;
        
        try 
        {
           // A VTException from StartAR drops the session and shows the exception message as an
           // error notification.
           arTraining.StartAR(ScreenInfo.Selected);            
        }
        catch (VTException e)
        {
           arTraining = null;
           _messenger.PublishOnUIThread(NotificationMessage.Error(e.Message, this, false));
        }
        
    }

    private void StartRefreshArFile()
    {
        if(!route.IsAR)
            return;

        _routeService.StartRefreshArFile(route);
    }

    private void StartServerInfoDownload()
    {
        serverInfoDownloader.StartGetOnlineRace(race.Id);
    }
    
    private async Task<bool> RefreshRace()
    {
        bool refreshed = await MainProgressHelper.WaitForTask(raceRefresher.RefreshOnceAsync(), true);
        if (!refreshed)
        {
            NotificationError(raceRefresher.GetDownloadError());
            return false;
        }

        return true;
    }

    private void ArTraining_Exited(ARRouteTrainingBase sender, object args)
    {
        arTraining = null;
        
        // A later start then awaits a fresh download rather than the result already used.
        StartServerInfoDownload();
    }
  }
}
