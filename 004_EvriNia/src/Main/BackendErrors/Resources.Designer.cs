namespace EvriNia.Main.BackendErrors {
    /// <summary>
    ///   The texts of the backend's errors (by the error's key) and of the backend's questions.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("EvriNia.Main.BackendErrors.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your sign-in is no longer valid. Please sign in again..
        /// </summary>
        internal static string OAuthFail {
            get {
                return ResourceManager.GetString("OAuthFail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Communication with the server failed..
        /// </summary>
        internal static string ServerCommunicationFailed {
            get {
                return ResourceManager.GetString("ServerCommunicationFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A Bluegiga Bluetooth dongle is connected. Use it for the Bluetooth sensors?.
        /// </summary>
        internal static string UseBlueGigaDialog {
            get {
                return ResourceManager.GetString("UseBlueGigaDialog", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Bluetooth dongle.
        /// </summary>
        internal static string UseBlueGigaDialogTitle {
            get {
                return ResourceManager.GetString("UseBlueGigaDialogTitle", resourceCulture);
            }
        }
    }
}
