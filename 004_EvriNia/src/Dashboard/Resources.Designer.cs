namespace EvriNia.Dashboard {
    /// <summary>
    ///   Třída prostředku pro prosazování jazyka atd.
    /// </summary>
    // Tato třída byla automaticky vygenerována programem StronglyTypedResourceBuilder
    // prostřednictvím nástroje, jako je ResGen nebo Visual Studio.
    // Chcete-li přidat nebo odebrat člena, upravte soubor .ResX a potom znovu spusťte nástroj ResGen
    // se zadaným switch /str nebo překompilujte projekt VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Vrací ResourceManager, který používá tuto třídu.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("EvriNia.Dashboard.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Přepíše vlastnost CurrentUICulture aktuálního vlákna u všech
        ///   vyhledávání prostředků pomocí této třídy pevně stanoveného typu.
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
        ///   Vyhledá přizpůsobený řetězec s názvem btnConnectAndRide.
        /// </summary>
        internal static string btnConnectAndRide {
            get {
                return ResourceManager.GetString("btnConnectAndRide", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přizpůsobený řetězec s názvem btnNeedHelp.
        /// </summary>
        internal static string btnNeedHelp {
            get {
                return ResourceManager.GetString("btnNeedHelp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přizpůsobený řetězec s názvem btnUpgrade.
        /// </summary>
        internal static string btnUpgrade {
            get {
                return ResourceManager.GetString("btnUpgrade", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přizpůsobený řetězec s názvem txtNoApiConnected.
        /// </summary>
        internal static string txtNoApiConnected {
            get {
                return ResourceManager.GetString("txtNoApiConnected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přizpůsobený řetězec s názvem txtOffline.
        /// </summary>
        internal static string txtOffline {
            get {
                return ResourceManager.GetString("txtOffline", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přizpůsobený řetězec s názvem txtReadyToRide.
        /// </summary>
        internal static string txtReadyToRide {
            get {
                return ResourceManager.GetString("txtReadyToRide", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přizpůsobený řetězec s názvem txtYouAreAlmost.
        /// </summary>
        internal static string txtYouAreAlmost {
            get {
                return ResourceManager.GetString("txtYouAreAlmost", resourceCulture);
            }
        }
    }
}
