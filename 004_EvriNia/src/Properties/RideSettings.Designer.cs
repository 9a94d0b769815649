using EvriNia.Training;

namespace EvriNia.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.9.0.0")]
    internal sealed partial class RideSettings : global::System.Configuration.ApplicationSettingsBase {
        
        private static RideSettings defaultInstance = ((RideSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new RideSettings())));

		public static RideSettings Default
        {
            get {
                return defaultInstance;
            }
        }
        

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Map")]
        public Routes.GoogleMapsComponent.GoogleMapType GoogleMapType {
            get {
                return ((Routes.GoogleMapsComponent.GoogleMapType)(this["GoogleMapType"]));
            }
            set {
                this["GoogleMapType"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AutoPause {
            get {
                return ((bool)(this["AutoPause"]));
            }
            set {
                this["AutoPause"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool Fullscreen {
            get {
                return ((bool)(this["Fullscreen"]));
            }
            set {
                this["Fullscreen"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool DetailAltitudeChart {
            get {
                return ((bool)(this["DetailAltitudeChart"]));
            }
            set {
                this["DetailAltitudeChart"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool WarmUp {
            get {
                return ((bool)(this["WarmUp"]));
            }
            set {
                this["WarmUp"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool CoolDown {
            get {
                return ((bool)(this["CoolDown"]));
            }
            set {
                this["CoolDown"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool DisplayAutoLaps {
            get {
                return ((bool)(this["DisplayAutoLaps"]));
            }
            set {
                this["DisplayAutoLaps"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool GraphPanel {
            get {
                return ((bool)(this["GraphPanel"]));
            }
            set {
                this["GraphPanel"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int ScreenNumber {
            get {
                return ((int)(this["ScreenNumber"]));
            }
            set {
                this["ScreenNumber"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.7")]
        public double MapDefaultZoom {
            get {
                return ((double)(this["MapDefaultZoom"]));
            }
            set {
                this["MapDefaultZoom"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowSecondaryView {
            get {
                return ((bool)(this["ShowSecondaryView"]));
            }
            set {
                this["ShowSecondaryView"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Distance")]
        public global::EvriNia.Settings.Difference PartnerDifference {
            get {
                return ((global::EvriNia.Settings.Difference)(this["PartnerDifference"]));
            }
            set {
                this["PartnerDifference"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Map")]
        public TrainingViewMode ProfileTrainingViewMode {
            get {
                return ((TrainingViewMode)(this["ProfileTrainingViewMode"]));
            }
            set {
                this["ProfileTrainingViewMode"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool PartnerPower {
            get {
                return ((bool)(this["PartnerPower"]));
            }
            set {
                this["PartnerPower"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowCurrentValuesPanel {
            get {
                return ((bool)(this["ShowCurrentValuesPanel"]));
            }
            set {
                this["ShowCurrentValuesPanel"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool EnableTrainingLoop {
            get {
                return ((bool)(this["EnableTrainingLoop"]));
            }
            set {
                this["EnableTrainingLoop"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool MuteVideo {
            get {
                return ((bool)(this["MuteVideo"]));
            }
            set {
                this["MuteVideo"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowPedalData {
            get {
                return ((bool)(this["ShowPedalData"]));
            }
            set {
                this["ShowPedalData"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool EnableMultiRideStream {
            get {
                return ((bool)(this["EnableMultiRideStream"]));
            }
            set {
                this["EnableMultiRideStream"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool EnableHotCalibrationDialog {
            get {
                return ((bool)(this["EnableHotCalibrationDialog"]));
            }
            set {
                this["EnableHotCalibrationDialog"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3")]
        public int StreetviewRefreshRate {
            get {
                return ((int)(this["StreetviewRefreshRate"]));
            }
            set {
                this["StreetviewRefreshRate"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int AdvancedPedalDataPlotStyle {
            get {
                return ((int)(this["AdvancedPedalDataPlotStyle"]));
            }
            set {
                this["AdvancedPedalDataPlotStyle"] = value;
            }
        }

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("0")]
		public int ARMapType
		{
			get
			{
				return ((int)(this["ARMapType"]));
			}
			set
			{
				this["ARMapType"] = value;
			}
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("2")]
		public int ARCameraDistance
		{
			get {
				return ((int)(this["ARCameraDistance"]));
			}
			set {
				this["ARCameraDistance"] = value;
			}
		}


		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("75")]
        public float ARMapCameraDistance {
            get {
                return ((float)(this["ARMapCameraDistance"]));
            }
            set {
                this["ARMapCameraDistance"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("40")]
        public float ARMapCameraAngle {
            get {
                return ((float)(this["ARMapCameraAngle"]));
            }
            set {
                this["ARMapCameraAngle"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ARMapTerrain {
            get {
                return ((bool)(this["ARMapTerrain"]));
            }
            set {
                this["ARMapTerrain"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UseNewUI {
            get {
                return ((bool)(this["UseNewUI"]));
            }
            set {
                this["UseNewUI"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UseNewUIAll {
            get {
                return ((bool)(this["UseNewUIAll"]));
            }
            set {
                this["UseNewUIAll"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int ARGraphicsQuality {
            get {
                return ((int)(this["ARGraphicsQuality"]));
            }
            set {
                this["ARGraphicsQuality"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ARVideoSmooth {
            get {
                return ((bool)(this["ARVideoSmooth"]));
            }
            set {
                this["ARVideoSmooth"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UpgradeRequired {
            get {
                return ((bool)(this["UpgradeRequired"]));
            }
            set {
                this["UpgradeRequired"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public float ARGlobalScaling
        {
            get
            {
                return ((float)(this["ARGlobalScaling"]));
            }
            set
            {
                this["ARGlobalScaling"] = value;
            }
        }
    }
}
