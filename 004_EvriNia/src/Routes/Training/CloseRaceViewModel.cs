/*
 * Close-race dialog. Continue publishes a resume message. End shows the cool-down when ride
 * settings enable it, and otherwise publishes the cool-down-finished message directly.
 */
using Caliburn.Micro;
using alroVel.Device;
using EvriNia.Routes.Messages;
using EvriNia.Training;

namespace EvriNia.Routes.Training
{
  public class CloseRaceViewModel : BaseDialogViewModel, IRemoteControlActionHandler
  {
    public void Continue()
    {
      messenger.PublishOnUIThread(TrainingMessage.ResumeTraining);
    }

    public void End()
    {
      if (Properties.RideSettings.Default.CoolDown)
      {
        messenger.PublishOnUIThread(TrainingMessage.ShowCoolDown);
        return;
      }
      
      messenger.PublishOnUIThread(new CoolDownFinishedMessage());
    }

    /// <summary>
    /// The left and default remote buttons continue, the right button ends, and any other action is
    /// ignored.
    /// </summary>
    public void OnRemoteControlAction(RemoteControlActionType action)
    {
      if (action.IsDialogLeft() || action.IsDialogDefault())
        Continue();
      else if (action.IsDialogRight())
        End();
    }
  }
}
