/*
 * Gives typed access to three user-scoped application settings through one shared instance,
 * Default. That instance is wrapped with ApplicationSettingsBase.Synchronized, so every caller
 * goes through the same synchronized object. Each property reads and writes its value by name
 * through the settings indexer, so the string keys must match the property names. Defaults come
 * from the attributes: an empty import directory and UpgradeRequired set to True. SelectedVideos
 * has no default value attribute.
 */
namespace EvriNia.Workouts {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.8.0.0")]
    internal sealed partial class WorkoutsSettings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Created once when the class is first used and shared by every caller of Default.
        /// </summary>
        private static WorkoutsSettings defaultInstance = ((WorkoutsSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new WorkoutsSettings())));

        public static WorkoutsSettings Default {
            get {
                return defaultInstance;
            }
        }

        /// <summary>
        /// With no default value attribute, callers should be prepared for an empty or missing
        /// collection.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Collections.Specialized.StringCollection SelectedVideos {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["SelectedVideos"]));
            }
            set {
                this["SelectedVideos"] = value;
            }
        }
        
        /// <summary>
        /// Starts as an empty string until a directory is stored.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string WorkoutImportDir {
            get {
                return ((string)(this["WorkoutImportDir"]));
            }
            set {
                this["WorkoutImportDir"] = value;
            }
        }
        
        /// <summary>
        /// Starts as True for each user until it is set to false and saved.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UpgradeRequired {
            get {
                return ((bool)(this["UpgradeRequired"]));
            }
            set {
                this["UpgradeRequired"] = value;
            }
        }
    }
}
