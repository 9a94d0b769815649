/*
 * Renders the rider's live training time, power, FTP percentage, heart rate, cadence and speed
 * into a CurrentValuesPanel, and reflects sensor state in how those values look. UpdateValues
 * reads each sample from the rider and passes it through CheckValue. A NaN value hides the
 * heart-rate or cadence sub-panel; any other value goes to SensorConnectionChanged, which dims or
 * restores the related texts and icons by changing their alpha. The four connected flags remember
 * the last applied state, so alpha is rewritten only when a state flips. SetUIFromTrainingState
 * separately colors the training-time background for each state and ignores repeated states.
 */
using Assets.Scripts.Utils;
using Assets.Scripts.Utils.Units;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.MainPanel {
    public class CurrentValuesPanelScript : MonoBehaviourWithLog {
        private const float PhoneComponentScale = 0.8F;

        public CurrentValuesPanel currentValuesPanel;
        public SettingsController settings;

        private bool powerConnected;
        private bool hrConnected;
        private bool cadenceConnected;
        private bool speedConnected;
        /// <summary>
        /// Starts as Finished, so a first call with Finished changes nothing and the background
        /// keeps the color set in the scene.
        /// </summary>
        private TrainingState lastState = TrainingState.Finished;

        public void SetUIFromTrainingState(TrainingState trainingState) {
            // Unchanged states return early, so the color is set once per transition rather than
            // every call.
            if (trainingState == lastState)
                return;

            logger.Info($"Training state changed, new state: {trainingState}");
            switch (trainingState) {
                case TrainingState.Prepared:
                    currentValuesPanel.trainingTimeBackground.GetComponent<Image>().color = VTColor.Blue;
                    break;
                case TrainingState.Running:
                    currentValuesPanel.trainingTimeBackground.GetComponent<Image>().color = VTColor.Black;
                    break;
                case TrainingState.Paused:
                    currentValuesPanel.trainingTimeBackground.GetComponent<Image>().color = VTColor.Orange;
                    break;
                case TrainingState.Finished:
                    currentValuesPanel.trainingTimeBackground.GetComponent<Image>().color = VTColor.Green;
                    break;
            }
            lastState = trainingState;
        }

        public void UpdateValues(RealRider rider, float trainingTime) {
            // Both unit labels exist in the panel; only the one matching the current unit setting
            // is enabled.
            bool metric = settings.Settings.UnitSystem == UnitSystem.Metric;
            currentValuesPanel.unitsKmph.enabled = metric;
            currentValuesPanel.unitsMph.enabled = !metric;

            // training time
            currentValuesPanel.trainingTime.text = TimeFormatter.Format(trainingTime, TimeFormat.Style1);

            // power
            bool measured;
            // measured tells whether a sensor supplied the value; it controls both the alpha
            // dimming and whether "N/A" is shown.
            float value = (float)rider.GetCurrentValue(SampleType.Power, out measured);
            CheckValue(value, SampleType.Power, measured);
            string[] powerParts = VTUnits.FormatPowerParts(value);
            currentValuesPanel.power.text = measured ? powerParts[0] : "N/A";
            currentValuesPanel.powerZone.text = measured ? rider.PowerZones.FormatVT(value) : string.Empty;

            // FTP percentage
            float ftpPercent = value / rider.FTP * 100;
            // A zero FTP would make ftpPercent infinite or NaN, but the text then shows "N/A"
            // instead; for example, 250 W against an FTP of 200 shows "125".
            currentValuesPanel.FTP.text = measured && rider.FTP != 0 ? ftpPercent.ToString("0") : "N/A";

            // heart rate
            value = (float)rider.GetCurrentValue(SampleType.HeartRate, out measured);
            CheckValue(value, SampleType.HeartRate, measured);
            string[] heartRateParts = VTUnits.FormatHeartRateParts(value);
            currentValuesPanel.heartRate.text = measured ? heartRateParts[0] : "N/A";
            currentValuesPanel.heartRateZone.text = measured ? rider.HeartRateZones.FormatVT(value) : string.Empty;

            // cadence
            value = (float)rider.GetCurrentValue(SampleType.Cadence, out measured);
            CheckValue(value, SampleType.Cadence, measured);
            string[] cadenceParts = VTUnits.FormatCadenceParts(value);
            currentValuesPanel.cadence.text = measured ? cadenceParts[0] : "N/A";

            // speed
            value = (float)rider.GetCurrentValue(SampleType.Speed, out measured);
            CheckValue(value, SampleType.Speed, measured);
            // Only speed formatting depends on the unit system; power, heart rate and cadence are
            // formatted the same way in either system.
            string[] speedParts = VTUnits.FormatSpeedParts(value, settings.Settings.UnitSystem);
            currentValuesPanel.speed.text = measured ? speedParts[0] : "N/A";
        }

        /// <summary>
        /// Power and speed only toggle alpha. Heart rate and cadence first make their sub-panel
        /// visible again, even when the connection state is unchanged, because an earlier NaN may
        /// have hidden it.
        /// </summary>
        private void SensorConnectionChanged(SampleType type, bool connected) {
            switch (type) {
                case SampleType.Power:
                    if (powerConnected == connected)
                        return;
                    SetElementAlpha(currentValuesPanel.power, connected);
                    SetElementAlpha(currentValuesPanel.powerZone, connected);
                    SetElementAlpha(currentValuesPanel.pwrIcon, connected);
                    SetElementAlpha(currentValuesPanel.FTP, connected);
                    SetElementAlpha(currentValuesPanel.ftpIcon, connected);
                    powerConnected = connected;
                    break;
                case SampleType.Speed:
                    if (speedConnected == connected)
                        return;
                    SetElementAlpha(currentValuesPanel.speed, connected);
                    SetElementAlpha(currentValuesPanel.unitsKmph, connected);
                    SetElementAlpha(currentValuesPanel.unitsMph, connected);
                    speedConnected = connected;
                    break;
                case SampleType.HeartRate:
                    SetPanelVisibility(currentValuesPanel.heartRatePanel, true);
                    if (hrConnected == connected)
                        return;
                    SetElementAlpha(currentValuesPanel.heartRate, connected);
                    SetElementAlpha(currentValuesPanel.heartRateZone, connected);
                    SetElementAlpha(currentValuesPanel.hrIcon, connected);
                    hrConnected = connected;
                    break;
                case SampleType.Cadence:
                    SetPanelVisibility(currentValuesPanel.cadencePanel, true);
                    if (cadenceConnected == connected)
                        return;
                    SetElementAlpha(currentValuesPanel.cadence, connected);
                    SetElementAlpha(currentValuesPanel.cadenceIcon, connected);
                    cadenceConnected = connected;
                    break;
            }
        }

        /// <summary>
        /// NaN means the value does not apply at all. For power and speed, DisablePanel does
        /// nothing, so their last alpha stays in place.
        /// </summary>
        private void CheckValue(float value, SampleType sampleType, bool valid) {
            if (!float.IsNaN(value))
                SensorConnectionChanged(sampleType, valid);
            else
                DisablePanel(sampleType);
        }

        private void DisablePanel(SampleType sampleType) {
            switch (sampleType) {
                case SampleType.HeartRate:
                    SetPanelVisibility(currentValuesPanel.heartRatePanel, false);
                    break;
                case SampleType.Cadence:
                    SetPanelVisibility(currentValuesPanel.cadencePanel, false);
                    break;
            }
        }

        private void SetPanelVisibility(Canvas panel, bool visible) {
            panel.enabled = visible;
        }

        /// <summary>
        /// Connected Text elements get DefaultTextAlpha, other connected graphics get
        /// DefaultIconAlpha, and any disconnected element gets DisabledAlpha; the RGB channels are
        /// kept.
        /// </summary>
        private void SetElementAlpha(MaskableGraphic element, bool enabled)
        {
            Color color = element.color;
            color.a = enabled
                ? element is Text ? VTColor.DefaultTextAlpha : VTColor.DefaultIconAlpha
                : VTColor.DisabledAlpha;
            element.color = color;
        }
    }
}
