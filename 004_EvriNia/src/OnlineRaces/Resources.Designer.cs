using System.ComponentModel;
using System.Globalization;
using System.Resources;

namespace EvriNia.OnlineRaces
{
    [System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCode]
    public class Resources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("EvriNia.OnlineRaces.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        public static string errRegistration
        {
            get { return ResourceManager.GetString("errRegistration", resourceCulture); }
        }

        public static string errUnregistration
        {
            get { return ResourceManager.GetString("errUnregistration", resourceCulture); }
        }

        public static string txtPretrainingRightBarInfoContent
        {
            get { return ResourceManager.GetString("txtPretrainingRightBarInfoContent", resourceCulture); }
        }

        public static string txtRaceEnded
        {
            get { return ResourceManager.GetString("txtRaceEnded", resourceCulture); }
        }

        public static string txtRaceListSyncFailed
        {
            get { return ResourceManager.GetString("txtRaceListSyncFailed", resourceCulture); }
        }

        public static string txtRightBarInfoContent
        {
            get { return ResourceManager.GetString("txtRightBarInfoContent", resourceCulture); }
        }

        public static string txtStartAndMore
        {
            get { return ResourceManager.GetString("txtStartAndMore", resourceCulture); }
        }

        public static string txtYouHaveFinished
        {
            get { return ResourceManager.GetString("txtYouHaveFinished", resourceCulture); }
        }
    }
}
