/*
 * Drives the ride's HUD from clicks and remote buttons. Start runs the warm-up ride when that
 * setting is on and the main ride otherwise, once the trainings are prepared. End finishes the
 * main ride, then starts the cool-down ride or quits. Each frame the results dialog is shown once
 * the main rider reaches the finish, and closing the error dialog runs a stored callback.
 */
using Assets.Scripts.Messaging;
using Assets.Scripts.Messaging.Data;
using Assets.Scripts.UI;
using Assets.Scripts.Utils;
using Assets.Scripts.Utils.UI;
using System;
using UnityEngine;

/// <summary>
/// The HUD of a route ride: starts and ends the ride (with the warm-up and cool-down), shows messages and results.
/// </summary>
public class UIContainer : MonoBehaviourWithLog
{
    public MessagingController messagingController;
    public RouteTrainingController trainingController;
    public FreeRideTrainingController warmUpTrainingController;
    public FreeRideTrainingController coolDownTrainingController;
    public SettingsController settingsController;
    public FlashMessageScript flashMessage;
    public RouteResultsDialogScript resultsDialog;
    public PartiallyModalDialogScript errorDialog;

    /// <summary>
    /// Callback run when the error dialog closes.
    /// </summary>
    private Action errorDialogClosed;

    /// <summary>
    /// Set when End starts the cool-down, after which End clicks are ignored.
    /// </summary>
    public bool Cooldown { get; private set; }

    public void Initialize()
    {
        // true includes inactive children, so hidden panels get the scale too.
        foreach (IGlobalScalingUIScript script in GetComponentsInChildren<IGlobalScalingUIScript>(true))
            script.SetGlobalUIScale(settingsController.Settings.globalScaling);
    }

    public void Destroy()
    {
        if (resultsDialog != null)
        {
            resultsDialog.Reset();
            resultsDialog.Hide();
        }
    }

    private void Update()
    {
        RouteRealRider rider = trainingController.MainRider;
        // Checked each frame; while the rider stays at the finish, the dialog is shown and given
        // the rider and running time again.
        if (resultsDialog != null && rider != null && rider.IsAtFinish)
        {
            resultsDialog.Show();
            resultsDialog.AddResults(rider, trainingController.Training.RunningTime);
        }
    }

    public void ShowErrorDialog(string message, Action closed)
    {
        logger.Error("Error dialog: {0}", message);
        errorDialogClosed = closed;
        // Without a dialog the callback runs at once, so the caller still continues.
        if (errorDialog == null)
        {
            OnErrorDialogClosed();
            return;
        }
        errorDialog.Show(message);
    }

    public void OnErrorDialogClosed()
    {
        if (errorDialog != null)
            errorDialog.Hide();
        errorDialogClosed?.Invoke();
    }

    public void SetCooldown(bool cooldown)
    {
        logger.Info("Cool down {0}", cooldown);
        Cooldown = cooldown;
    }

    // starts the warm-up when it is on, else the ride itself
    public void OnStartTrainingClicked()
    {
        // Needs the main and the warm-up training both still prepared, so a click after either has
        // started does nothing.
        if (!trainingController.Initialized || !trainingController.Training.IsPrepared || !warmUpTrainingController.Training.IsPrepared)
            return;
        if (settingsController.Settings.warmUp)
            warmUpTrainingController.StartRide();
        else
            trainingController.StartRide();
    }

    // finishes the ride, then cools down or quits
    public void OnEndTrainingClicked()
    {
        // Ignored before the ride has started and during the cool-down.
        if (trainingController.Training.IsPrepared || Cooldown)
            return;
        trainingController.FinishRide();
        if (settingsController.Settings.coolDown)
        {
            SetCooldown(true);
            coolDownTrainingController.StartRide();
        }
        else
        {
            messagingController.Quit();
        }
    }

    public void OnRemoteControl(RemoteControlActionType action)
    {
        logger.Info("Remote control {0}", action);
        Training training = trainingController.Training;
        switch (action)
        {
            case RemoteControlActionType.Middle:
                // The middle button does the one action that fits the state, checked in this
                // order: start, end at the finish, pause, resume.
                if (training.IsPrepared)
                    OnStartTrainingClicked();
                else if (trainingController.MainRider != null && trainingController.MainRider.IsAtFinish)
                    OnEndTrainingClicked();
                else if (training.IsRunning)
                    trainingController.PauseRide();
                else if (training.IsPaused)
                    trainingController.ResumeRide();
                break;
            // Left and right page through the ride's pages with wrap-around; other actions do
            // nothing.
            case RemoteControlActionType.Left:
                trainingController.trainingPagerController.ShowPage(-1);
                break;
            case RemoteControlActionType.Right:
                trainingController.trainingPagerController.ShowPage(1);
                break;
        }
    }
}

/// <summary>
/// Shows a text for a fixed time, then hides itself.
/// </summary>
public class FlashMessageScript : MonoBehaviourWithLog
{
    /// <summary>
    /// Seconds a message stays on screen.
    /// </summary>
    private const float DisplayDuration = 5f;

    public UnityEngine.UI.Text text;

    public void ShowFlasMessage(string message)
    {
        logger.Info("Flash message: {0}", message);
        if (text != null)
            text.text = message;
        gameObject.SetActive(true);
        // The object is activated first because Unity cannot start a coroutine on an inactive
        // object; earlier coroutines keep running, so a message shown 3 s after another is hidden
        // 2 s later.
        StartCoroutine(HideAfterDelay());
    }

    private System.Collections.IEnumerator HideAfterDelay()
    {
        yield return new WaitForSeconds(DisplayDuration);
        gameObject.SetActive(false);
    }
}
