/*
 * Shows the main rider's current gear as a mask bar laid over evenly spaced markers, and lets plus
 * and minus buttons change the gear. Update watches the training controller's main rider. When
 * that rider changes, Initialize runs once to recompute the width per gear, rebuild the markers
 * and resize the mask. Each button click keeps the gear index within 0..BikeGearCount-1, sends a
 * "set_gear" message with the rider's user ID and gear as JSON, and resizes the mask. The click
 * handlers read mainRider, so they depend on Update having already picked up a main rider.
 */
using Assets.Scripts.Messaging;
using Assets.Scripts.Messaging.Data;
using Assets.Scripts.Utils;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GearingScript : MonoBehaviourWithLog {
    private const float HorizontalControlWidth = 198;
    private const float VerticalControlWidth = 160;
    
    public RouteTrainingController routeTrainingController;
    public MessagingController messagingController;
    public Image mask;
    public GameObject markerPrefab;
    public Canvas markersCanvas;
    public Button buttonPlus;
    public Button buttonMinus;
    public bool horizontal;

    private List<GameObject> markerGameObjects = new List<GameObject>();
    private RouteRealRider mainRider;
    private float gearWidth;
    private bool initialized;

    private void Initialize() {
        if (initialized)
            return;
        // Splits the control's width evenly among the gears; for example, a horizontal control
        // with 11 gears gives 198 / 11 = 18 units per gear.
        gearWidth = (horizontal ? HorizontalControlWidth : VerticalControlWidth) / mainRider.BikeGearCount;
        CreateMarkers();
        UpdateMask();
        initialized = true;
    }

    private void OnDestroy() {
        logger.Info("Destroy");
        foreach (var markerGameObject in markerGameObjects)
            Destroy(markerGameObject);
    }

    void Update() {
        if (routeTrainingController.MainRider == null)
            return;
        // A different rider instance clears initialized, so the width and markers are rebuilt for
        // that rider's gear count.
        if (mainRider != routeTrainingController.MainRider) {
            mainRider = routeTrainingController.MainRider;
            initialized = false;
        }
        if (!initialized)
            Initialize();
        // Checked every frame, so plus is disabled at the top gear (BikeGearCount - 1) and minus
        // is disabled at gear 0.
        buttonPlus.interactable = mainRider.BikeGear < mainRider.BikeGearCount - 1;
        buttonMinus.interactable = mainRider.BikeGear > 0;
    }

    public void ButtonPlusClick() {
        // The message is still sent and the mask refreshed when the gear is already at the top and
        // does not change.
        if (mainRider.BikeGear < mainRider.BikeGearCount - 1)
            mainRider.BikeGear++;
        logger.Info("GearUp clicked, set gear index " + mainRider.BikeGear);
        SendSetGearMessage();
        UpdateMask();
    }

    public void ButtonMinusClick() {
        if (mainRider.BikeGear > 0)
            mainRider.BikeGear--;
        logger.Info("GearDown clicked, set gear index " + mainRider.BikeGear);
        SendSetGearMessage();
        UpdateMask();
    }

    private void SendSetGearMessage() {
        logger.Info("Send gearing message");
        var data = new SetGearData() {
            ID = mainRider.UserID,
            gear = mainRider.BikeGear
        };
        messagingController.Send("set_gear", JsonUtility.ToJson(data));
    }

    /// <summary>
    /// Creates gear markers.
    /// Deletes existing ones when recreating.
    /// </summary>
    private void CreateMarkers() {
        foreach (var markerGameObject in markerGameObjects)
            Destroy(markerGameObject);
        markerGameObjects.Clear();

        logger.Info($"Creating {mainRider.BikeGearCount} gearing segments");
        // Markers sit between gears, so N gears give N-1 markers at 1..N-1 gear widths from the
        // canvas origin, scaled by UIUtils.Scale; with 3 gears, markers go at 1 and 2 gear widths.
        for (int i = 1; i < mainRider.BikeGearCount; i++) {
            if (horizontal) {
                var go = Instantiate(markerPrefab, new Vector3(
                    markersCanvas.transform.position.x + i * gearWidth * UIUtils.Scale,
                    markersCanvas.transform.position.y),
                    markersCanvas.transform.rotation, markersCanvas.transform);
                markerGameObjects.Add(go);
            } else {
                var go = Instantiate(markerPrefab, new Vector3(
                    markersCanvas.transform.position.x,
                    markersCanvas.transform.position.y + i * gearWidth * UIUtils.Scale),
                    markersCanvas.transform.rotation, markersCanvas.transform);
                markerGameObjects.Add(go);
            }
        }
    }

    void UpdateMask() {
        // The mask covers gears 0 through the current one; gear index 2 at 18 units per gear gives
        // a width of 54. Only the x size is set, in both orientations, and the height is kept.
        mask.rectTransform.sizeDelta = new Vector2((mainRider.BikeGear + 1) * gearWidth, mask.rectTransform.sizeDelta.y);
    }
}
