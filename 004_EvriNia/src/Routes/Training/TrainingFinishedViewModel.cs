/*
 * Finished dialog for either a training or a race. The constructor reads race mode once from the
 * running training profile, and the texts and allowed actions follow from it. In race mode
 * restarting is disabled and any remote action ends the ride. Ending shows the cool-down when ride
 * settings enable it, and otherwise publishes cool-down-finished directly.
 */
using alroVel;
using alroVel.Device;
using alroVel.Training.Profile;
using EvriNia.Routes.Messages;
using EvriNia.Training.CurrentDataPanel;
using Caliburn.Micro;
using alroVel.User;
using EvriNia.Properties;
using EvriNia.Training;

namespace EvriNia.Routes.Training
{
  public class TrainingFinishedViewModel : BaseDialogViewModel, IRemoteControlActionHandler
  {
    public string FinishedText
    {
      get { return !_raceMode ? Resources.txtTrainingFinished : Resources.txtRaceFinished; }
    }
    public string EndText
    {
      get { return !_raceMode ? Resources.txtEndTraining : Resources.txtEndRace; }
    }

    public TrainingFinishedViewModel()
    {
      NotifyOfPropertyChange(() => EnableAgain);
      
      var appBackend = IoC.Get< dravivioApplicationBackend >();
      var training = appBackend.RunningTraining as dravivioTrainingProfile;
      // If the running training is missing or is not a dravivioTrainingProfile, race mode stays
      // false and the dialog behaves as a training.
      if (training != null)
        _raceMode = training.RaceMode;
    }
    
    public bool EnableAgain
    {
      get { return !_raceMode; }
    }
    
    public void StartAgain()
    {
      messenger.PublishOnUIThread(TrainingMessage.RestartTraining);
    }

    public void EndTraining()
    {
      if (Properties.RideSettings.Default.CoolDown)
      {
        messenger.PublishOnUIThread(TrainingMessage.ShowCoolDown);
        return;
      }
      
      messenger.PublishOnUIThread(new CoolDownFinishedMessage());
    }

    public void OnRemoteControlAction(RemoteControlActionType action)
    {
      if (!EnableAgain)
      {
        EndTraining();
        return;
      }

      // Outside race mode, left or default restarts, and every other action ends.
      if (action.IsDialogLeft() || action.IsDialogDefault())
        StartAgain();
      else
        EndTraining();
    }

    private readonly bool _raceMode;
  }
}
