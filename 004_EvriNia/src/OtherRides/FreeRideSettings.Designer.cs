namespace EvriNia.OtherRides {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.3.0.0")]
    internal sealed partial class FreeRideSettings : global::System.Configuration.ApplicationSettingsBase {
        
        private static FreeRideSettings defaultInstance = ((FreeRideSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new FreeRideSettings())));
        
        public static FreeRideSettings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string VideoPath {
            get {
                return ((string)(this["VideoPath"]));
            }
            set {
                this["VideoPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SlopeMode {
            get {
                return ((bool)(this["SlopeMode"]));
            }
            set {
                this["SlopeMode"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public float ChangeOffset {
            get {
                return ((float)(this["ChangeOffset"]));
            }
            set {
                this["ChangeOffset"] = value;
            }
        }
    }
}
