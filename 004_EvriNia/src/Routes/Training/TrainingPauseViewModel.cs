/*
 * Pause dialog. Continuing publishes a resume message, and ending either shows the cool-down or,
 * when ride settings disable it, publishes cool-down-finished. Subscribe and Unsubscribe register
 * and remove this instance on the event aggregator, so the caller decides when it receives
 * messages.
 */
using System;
using System.Windows;
using Caliburn.Micro;
using alroVel;
using alroVel.Route;
using alroVel.Workout;
using EvriNia.Routes.Messages;
using alroVel.Training.Profile;

namespace EvriNia.Routes.Training
{
  public class TrainingPauseViewModel : BaseDialogViewModel
  {
    public void ContinueTraining()
    {
      messenger.PublishOnUIThread(TrainingMessage.ResumeTraining);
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

    public void Subscribe()
    {
      messenger.Subscribe(this);
    }

    public void Unsubscribe()
    {
      messenger.Unsubscribe(this);
    }
  }
}
