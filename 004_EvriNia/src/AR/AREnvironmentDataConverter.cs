/*
 * Moves AR ride settings between the stored ride settings and the EnvironmentData object exchanged
 * with the AR client. GetData builds the object from RideSettings.Default, the main user, the
 * optional server info and the mock trainers. SetData writes the AR-editable fields back, saves
 * them quietly, then applies the simulator power to the mock trainers. The mock trainer list is
 * captured once in the constructor, so devices added later are not seen. A bike save happens only
 * after the simulator power has actually changed some mock trainer.
 */
using System;
using System.Linq;
using alroVel;
using alroVel.AR;
using alroVel.Device;
using alroVel.Device.Mock;
using alroVel.User;
using EvriNia.AR.Shared.Data;
using EvriNia.Helper;
using EvriNia.Properties;

namespace EvriNia.AR
{
    public class AREnvironmentDataConverter
    {
        /// <summary>
        /// Returned as simulator power when the user has no mock trainer at all.
        /// </summary>
        private const int PowerAuto = -2;
        /// <summary>
        /// Marks "no fixed power": any negative power from a mock trainer or from the client is
        /// normalised to this value.
        /// </summary>
        private const int PowerNone = -1;

        private readonly dravivioUser mainUser;
        private readonly MultiplayerServerInfo serverInfo;

        private dravivioDeviceMockInfo[] mockTrainerInfo;
        /// <summary>
        /// Set by the MockPower setter once a mock trainer's power has changed; SetData then saves
        /// the user's bike.
        /// </summary>
        private bool saveBike;

        public AREnvironmentDataConverter(dravivioUser user, MultiplayerServerInfo serverInfo)
        {
            mainUser = user ?? throw new ArgumentNullException("user");
            // May be null; GetData then sends a null mpServer.
            this.serverInfo = serverInfo;
            var devices = user.DeviceManager.Devices;
            // Keeps only devices whose info is a mock trainer info; the first one is treated as
            // the reference for reading power.
            mockTrainerInfo = devices.Select(x => x.DeviceInfo).OfType<dravivioDeviceMockInfo>().ToArray();
        }

        public EnvironmentData GetData()
        {
            var settings = RideSettings.Default;
            var data = new EnvironmentData
            {
                unitSystem = (int)mainUser.UnitSystem,
                language = CultureHelper.CurrentSupportedLang,
                mapType = settings.ARMapType,
                cameraDistance = settings.ARCameraDistance,
                mapCameraDistance = settings.ARMapCameraDistance,
                mapCameraAngle = settings.ARMapCameraAngle,
                mapTerrain = settings.ARMapTerrain,
                mpServer = serverInfo?.ConnectionString,
                graphicsQualityLevel = settings.ARGraphicsQuality,
                videoSmooth = settings.ARVideoSmooth,
                globalScaling = settings.ARGlobalScaling,
                autoPause = settings.AutoPause,
                altitudeDetail = settings.DetailAltitudeChart,
                autoLoop = settings.EnableTrainingLoop,
                warmUp = settings.WarmUp,
                coolDown = settings.CoolDown,
                secondaryView = settings.ShowSecondaryView,
                multiRideStream = settings.EnableMultiRideStream,
                appVersion = dravivioApplicationBackendConfig.AppVersion,
                simulatorPower = MockPower,
                saveActivity = !mainUser.DeviceManager.Trainer.IsMock
            };
            return data;
        }

        public void SetData(EnvironmentData data)
        {
            var settings = RideSettings.Default;
            settings.ARMapType = data.mapType;
            settings.ARCameraDistance = data.cameraDistance;
            settings.ARMapCameraDistance = data.mapCameraDistance;
            settings.ARMapCameraAngle = data.mapCameraAngle;
            settings.ARMapTerrain = data.mapTerrain;
            settings.ARGraphicsQuality = data.graphicsQualityLevel;
            settings.ARVideoSmooth = data.videoSmooth;
            settings.ARGlobalScaling = data.globalScaling;
            settings.AutoPause = data.autoPause;
            settings.DetailAltitudeChart = data.altitudeDetail;
            settings.EnableTrainingLoop = data.autoLoop;
            settings.WarmUp = data.warmUp;
            settings.CoolDown = data.coolDown;
            settings.ShowSecondaryView = data.secondaryView;
            // Settings are saved before MockPower is applied, so a power change is persisted
            // separately through the bike save below.
            settings.SaveQuietly();
            MockPower = data.simulatorPower;
            if (saveBike)
            {
                mainUser.Bike.Save();
            }
        }

        /// <summary>
        /// Simulator power as seen by the client. Example: no mocks gives -2; first mock at 150
        /// gives 150; first mock at -3 gives -1.
        /// </summary>
        private int MockPower
        {
            get
            {
                if (mockTrainerInfo.Length == 0)
                {
                    return PowerAuto;
                }
                var power = mockTrainerInfo[0].Power;
                return power >= 0 ? power : PowerNone;
            }
            set
            {
                // Any negative input, including -2, collapses to -1 before comparison.
                if (value < 0)
                {
                    value = PowerNone;
                }
                // Compares only against the first mock; if it already holds the value, nothing
                // changes and no bike save is flagged.
                if (mockTrainerInfo.Length == 0 || mockTrainerInfo[0].Power == value)
                {
                    return;
                }
                // All mock trainers get the same power so they stay consistent with the first one.
                foreach (var info in mockTrainerInfo)
                {
                    info.Power = value;
                }
                saveBike = true;
            }
        }
    }
}
