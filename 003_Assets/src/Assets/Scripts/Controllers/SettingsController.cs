/*
 * Holds the current EnvironmentData settings and applies the graphics part of them every frame. It
 * sends the settings to the messaging layer on Apply and offers UI setter methods that write
 * single fields.
 */
using Assets.Scripts.Messaging.Data;
using UnityEngine;

public class SettingsController : MonoBehaviour {
    private const float MapCameraDistanceMin = 20f;
    private const float MapCameraDistanceMax = 500f;
    private const float MapCameraDistanceZoomStep = 10f;

    private EnvironmentData settings;
    private static readonly EnvironmentData defaultSettings = new EnvironmentData();
    public Assets.Scripts.Messaging.MessagingController messagingController;

    public EnvironmentData Settings {
        // Until a real settings object is assigned, reads and writes go to one static default
        // instance shared by every SettingsController.
        get { return settings == null ? defaultSettings : settings; }
        set { this.settings = value; }
    }

    private void Update() {
        // Compares the quality level every frame and acts only on a change, setting Unity's
        // quality and telling the route controller to match its resolution.
        if (QualitySettings.GetQualityLevel() != Settings.graphicsQualityLevel) {
            QualitySettings.SetQualityLevel(Settings.graphicsQualityLevel, true);
            messagingController.routeTrainingController.SetResolution(Settings.graphicsQualityLevel);
        }
    }

    public void Apply() {
        // Nothing is sent while only the defaults are in use.
        if (settings == null) {
            return;
        }

        messagingController.Send("set_environment", JsonUtility.ToJson(this.Settings));
    }

    public void MapZoomOut() {
        var newMapCameraDistance = this.Settings.mapCameraDistance + MapCameraDistanceZoomStep;
        // Zooming out is capped at MapCameraDistanceMax, so 495 becomes 500 rather than 505.
        this.Settings.mapCameraDistance = newMapCameraDistance<=MapCameraDistanceMax? newMapCameraDistance: MapCameraDistanceMax;
    }

    public void MapZoomIn() {
        var newMapCameraDistance = this.Settings.mapCameraDistance - MapCameraDistanceZoomStep;
        // Zooming in is floored at MapCameraDistanceMin, so 25 becomes 20 rather than 15.
        this.Settings.mapCameraDistance = newMapCameraDistance >= MapCameraDistanceMin ? newMapCameraDistance : MapCameraDistanceMin;
    }

    public void UpdateMapCameraDistance(float value) {
        this.Settings.mapCameraDistance = value;
    }

    public void UpdateMapCameraAngle(float value) {
        this.Settings.mapCameraAngle = value;
    }

    public void UpdateMapTerrain(bool value) {
        this.Settings.mapTerrain = value;
    }

    public void UpdateVideoSmmoth(bool value) {
        // The value is ignored unless the current route data uses optical flow.
        if (messagingController.routeTrainingController.RouteData.useOpticalFlow) {
            this.Settings.videoSmooth = value;
        }
    }

    public void UpdateMapType(int value) {
        this.Settings.mapType = value;
    }

    public void UpdateAutoPause(bool value) {
        this.Settings.autoPause = value;
    }

    public void UpdateAltitudeDetail(bool value) {
        this.Settings.altitudeDetail = value;
    }

    public void UpdateCameraDistance(int value) {
        this.Settings.cameraDistance = value;
    }

    public void UpdateCooldown(bool value) {
        this.Settings.coolDown = value;
    }

    public void UpdateWarmup(bool value) {
        this.Settings.warmUp = value;
    }

    public void UpdateAutoloop(bool value) {
        this.Settings.autoLoop = value;
    }

    public void UpdateSecondaryView(bool value) {
        this.Settings.secondaryView = value;
    }

    public void UpdateSimulatorPower(float value) {
        // The float is truncated to an integer, so 149.9 is stored as 149.
        this.Settings.simulatorPower = (int)value;
    }

    public void UpdateGraphicsQualityLevel(int index) {
        this.Settings.graphicsQualityLevel = index;
    }
}
