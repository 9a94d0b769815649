using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;

namespace EvriNia.Training
{
    [CompilerGenerated]
    [DebuggerNonUserCode]
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    internal class Resources
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    ResourceManager resourceManager = (resourceMan = new ResourceManager("EvriNia.Training.Resources", typeof(Resources).Assembly));
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string ARSystemCheckTitle => ResourceManager.GetString("ARSystemCheckTitle", resourceCulture);

        internal static string ARVideoCodecsMissing => ResourceManager.GetString("ARVideoCodecsMissing", resourceCulture);

        internal static string btnDeleteRide => ResourceManager.GetString("btnDeleteRide", resourceCulture);

        internal static string btnSaveRide => ResourceManager.GetString("btnSaveRide", resourceCulture);

        internal static string errSubscriptionFree => ResourceManager.GetString("errSubscriptionFree", resourceCulture);

        internal static string errSubscriptionPremiumRequired => ResourceManager.GetString("errSubscriptionPremiumRequired", resourceCulture);

        internal static string menuEnd => ResourceManager.GetString("menuEnd", resourceCulture);

        internal static string menuFile => ResourceManager.GetString("menuFile", resourceCulture);

        internal static string menuGraph => ResourceManager.GetString("menuGraph", resourceCulture);

        internal static string menuMini => ResourceManager.GetString("menuMini", resourceCulture);

        internal static string menuPause => ResourceManager.GetString("menuPause", resourceCulture);

        internal static string menuStats => ResourceManager.GetString("menuStats", resourceCulture);

        internal static string menuVideo => ResourceManager.GetString("menuVideo", resourceCulture);

        internal static string menuView => ResourceManager.GetString("menuView", resourceCulture);

        internal static string SelectTrainerFirst => ResourceManager.GetString("SelectTrainerFirst", resourceCulture);

        internal static string txtAdvancedPedalDataNoAccess => ResourceManager.GetString("txtAdvancedPedalDataNoAccess", resourceCulture);

        internal static string txtAutoStop => ResourceManager.GetString("txtAutoStop", resourceCulture);

        internal static string txtAutoStopTitle => ResourceManager.GetString("txtAutoStopTitle", resourceCulture);

        internal static string txtCalibrate => ResourceManager.GetString("txtCalibrate", resourceCulture);

        internal static string txtDisplaySettings => ResourceManager.GetString("txtDisplaySettings", resourceCulture);

        internal static string txtHotCalibrationReady => ResourceManager.GetString("txtHotCalibrationReady", resourceCulture);

        internal static string txtLaps => ResourceManager.GetString("txtLaps", resourceCulture);

        internal static string txtMissingPower => ResourceManager.GetString("txtMissingPower", resourceCulture);

        internal static string txtMissingSecondPedal => ResourceManager.GetString("txtMissingSecondPedal", resourceCulture);

        internal static string txtMissingSpeed => ResourceManager.GetString("txtMissingSpeed", resourceCulture);

        internal static string txtNoLaps => ResourceManager.GetString("txtNoLaps", resourceCulture);

        internal static string txtNoTrainerSelected => ResourceManager.GetString("txtNoTrainerSelected", resourceCulture);

        internal static string txtOrStartPedaling => ResourceManager.GetString("txtOrStartPedaling", resourceCulture);

        internal static string txtPedalBalance => ResourceManager.GetString("txtPedalBalance", resourceCulture);

        internal static string txtPedalDataTooltip => ResourceManager.GetString("txtPedalDataTooltip", resourceCulture);

        internal static string txtResumeTraining => ResourceManager.GetString("txtResumeTraining", resourceCulture);

        internal static string txtSettings => ResourceManager.GetString("txtSettings", resourceCulture);

        internal static string txtSettings_AllowVideo => ResourceManager.GetString("txtSettings_AllowVideo", resourceCulture);

        internal static string txtSettings_EnableMultiRideStreaming => ResourceManager.GetString("txtSettings_EnableMultiRideStreaming", resourceCulture);

        internal static string txtSettings_MockPower => ResourceManager.GetString("txtSettings_MockPower", resourceCulture);

        internal static string txtSettings_MuteVideo => ResourceManager.GetString("txtSettings_MuteVideo", resourceCulture);

        internal static string txtSettings_PromptHotCalibration => ResourceManager.GetString("txtSettings_PromptHotCalibration", resourceCulture);

        internal static string txtSettings_ShowPedalData => ResourceManager.GetString("txtSettings_ShowPedalData", resourceCulture);

        internal static string txtSettings_StreetviewRefreshRate => ResourceManager.GetString("txtSettings_StreetviewRefreshRate", resourceCulture);

        internal static string txtStartTraining => ResourceManager.GetString("txtStartTraining", resourceCulture);

        internal static string txtStopTraining => ResourceManager.GetString("txtStopTraining", resourceCulture);

        internal static string txtTrainerDisconnected => ResourceManager.GetString("txtTrainerDisconnected", resourceCulture);

        internal static string txtTrainingPaused => ResourceManager.GetString("txtTrainingPaused", resourceCulture);

        internal static string txtTrialShort => ResourceManager.GetString("txtTrialShort", resourceCulture);

        internal static string txtTrialVerifyEmailAgain => ResourceManager.GetString("txtTrialVerifyEmailAgain", resourceCulture);

        internal static string txtTrialVerifyEmailContinue => ResourceManager.GetString("txtTrialVerifyEmailContinue", resourceCulture);

        internal static string txtWarmUp => ResourceManager.GetString("txtWarmUp", resourceCulture);

        internal static string txtZones => ResourceManager.GetString("txtZones", resourceCulture);

        internal Resources()
        {
        }
    }

}
