/*
 * Serializable settings sent to the AR side, with a default for every field so that a new instance
 * is usable without setting anything.
 */
using System;

namespace EvriNia.AR.Shared.Data
{
    [Serializable]
    public class EnvironmentData
    {
        public string language = "en";
        public int unitSystem = 0;
        public int mapType = 0;
        public float mapCameraDistance = 75;
        public float mapCameraAngle = 40;
        public bool mapTerrain = true;
        public bool videoSmooth = true;
        public float globalScaling = 1;
        public int cameraDistance = 0;
        /// <summary>
        /// Defaults to an empty string rather than null.
        /// </summary>
        public string appVersion = string.Empty;
        public bool autoPause = true;
        public bool autoLoop = false;
        public int graphicsQualityLevel = 0;
        public string mpServer = null;
        public bool altitudeDetail = true;
        public bool warmUp = true;
        public bool coolDown = true;
        /// <summary>
        /// Stored as the enum's integer value, defaulting to the None simulator value.
        /// </summary>
        public int simulatorPower = (int)alroVel.Training.dravivioPowerSimulator.None;
        public bool saveActivity = true;
        public bool multiRideStream = false;
        public bool secondaryView = true;
    }
}
