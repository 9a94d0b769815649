/*
 * Drives the in-training menu. The Menu struct groups the scene's canvases and buttons, and
 * MenuScript shows or hides the menu and its settings and find-rider sub-panels. Showing a
 * sub-panel deactivates the menu buttons and enables the panel's canvas; hiding it does the
 * reverse. Show enables buttons based on whether the route has video, whether warmup or cooldown
 * is running, and race mode. Start hides everything, and Hide closes any open sub-panel before
 * deactivating the menu itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public struct Menu {
    public Canvas menuButtons;
    public Canvas settingsPanel;
    public Canvas settingsItems;
    public Canvas findRidersPanel;
    public RectTransform settingsScrollbar;
    public Canvas trainingPagesButtons;
    public Canvas utilityButtons;
    public Button videoButton;
    public Button statisticsButton;
    public Button mapButton;
    public Button settingsButton;
    public Button endButton;
    public Button findRidersButton;
    public Button nearbyButton;
    public Button pedalDataButton;
    public Button lapButton;

    /// <summary>
    /// Builds a new list of the nine buttons on each read; the canvases are not included.
    /// SetPhoneSize uses it to resize every button.
    /// </summary>
    public List<Button> Buttons {
        get {
            var buttons = new List<Button>();
            buttons.Add(videoButton);
            buttons.Add(statisticsButton);
            buttons.Add(mapButton);
            buttons.Add(nearbyButton);
            buttons.Add(pedalDataButton);
            buttons.Add(lapButton);
            buttons.Add(settingsButton);
            buttons.Add(endButton);
            buttons.Add(findRidersButton);
            return buttons;
        }
    }
}

public class MenuScript : PhoneSizeScalingScript {
    public RouteTrainingController trainingController;
    public FreeRideTrainingController warmupController;
    public FreeRideTrainingController cooldownController;
    public KeyboardShortcutsController keyboardShortcutsController;
    public FindRidersScript findRidersScript;
    public Menu view;
    private const float PhoneButtonSize = 62;

    protected override void Start() {
        base.Start();
        Hide();
        HideSettings();
        HideFindRider();
    }

    private void SetButton(Button button, bool enabled) {
        button.interactable = enabled;
    }

    public void ShowSettings() {
        logger.Info("show settings");
        ShowPanel(view.settingsPanel);
    }

    public void HideSettings() {
        logger.Info("hide settings");
        HidePanel(view.settingsPanel);
    }

    public void ShowFindRider() {
        logger.Info("Show find rider");
        // Keyboard shortcuts stay off while the find-rider panel is open; HideFindRider turns them
        // back on.
        keyboardShortcutsController.gameObject.SetActive(false);
        ShowPanel(view.findRidersPanel);
        findRidersScript.Init();
    }

    public void HideFindRider() {
        logger.Info("hide find rider");
        keyboardShortcutsController.gameObject.SetActive(true);
        HidePanel(view.findRidersPanel);
    }

    private void ShowPanel(Canvas panel) {
        view.menuButtons.gameObject.SetActive(false);
        panel.gameObject.SetActive(true);
        panel.GetComponent<Canvas>().enabled = true;
    }

    private void HidePanel(Canvas panel) {
        view.menuButtons.gameObject.SetActive(true);
        // Only the Canvas component is disabled and the panel's game object stays active, so Hide
        // still sees the panel as active and calls its hide method again.
        panel.GetComponent<Canvas>().enabled = false;
    }

    public void Show() {
        logger.Info("show menu");
        gameObject.SetActive(true);
        SetButton(view.videoButton, trainingController.Route.HasVideo);
        // End and statistics are disabled while warmup or cooldown is running; find riders is
        // disabled in race mode.
        SetButton(view.endButton, !warmupController.Training.IsRunning && !cooldownController.Training.IsRunning);
        SetButton(view.statisticsButton, !warmupController.Training.IsRunning && !cooldownController.Training.IsRunning);
        SetButton(view.findRidersButton, !trainingController.RaceMode);
    }

    public void Hide() {
        logger.Info("hide menu");
        // Sub-panels are closed first, which restores the menu buttons and keyboard shortcuts
        // before the whole menu is deactivated.
        if (view.settingsPanel.gameObject.activeInHierarchy)
            HideSettings();
        if (view.findRidersPanel.gameObject.activeInHierarchy)
            HideFindRider();
        gameObject.SetActive(false);
    }

    public override void SetPhoneSize() {
        view.Buttons.ForEach(button => {
            button.GetComponent<RectTransform>().sizeDelta = new Vector2(PhoneButtonSize, PhoneButtonSize);
        });

        // Stacks the menu buttons vertically, 40 units apart.
        var group = view.menuButtons.gameObject.AddComponent<VerticalLayoutGroup>();
        group.spacing = 40;

        // A top-center pivot makes these button groups resize from their top edge.
        view.trainingPagesButtons.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 1);
        view.utilityButtons.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 1);

        // The nearby, pedal data and lap buttons are made visible in the phone layout.
        view.nearbyButton.gameObject.SetActive(true);
        view.pedalDataButton.gameObject.SetActive(true);
        view.lapButton.gameObject.SetActive(true);

        // In the phone layout, the settings panel is 300 tall, its items area 265, and the
        // scrollbar 300, with y at 0 and its pivot at the middle of its right edge.
        var settingsPanelSize = view.settingsPanel.GetComponent<RectTransform>().sizeDelta;
        settingsPanelSize.y = 300;
        view.settingsPanel.GetComponent<RectTransform>().sizeDelta = settingsPanelSize;

        Vector2 size = view.settingsItems.GetComponent<RectTransform>().sizeDelta;
        size.y = 265;
        view.settingsItems.GetComponent<RectTransform>().sizeDelta = size;

        size = view.settingsScrollbar.sizeDelta;
        size.y = 300;
        view.settingsScrollbar.sizeDelta = size;

        var position = view.settingsScrollbar.anchoredPosition;
        position.y = 0;
        view.settingsScrollbar.anchoredPosition = position;
        view.settingsScrollbar.pivot = new Vector2(1, 0.5f);
    }
}
