/*
 * Maps each settings tab name to a new view instance when the tab control asks for its content.
 */
using EvriNia.Controls;

namespace EvriNia.Settings
{
    public class SettingsViewModel : TabControlViewModel
    {
        /// <summary>
        /// Four tab names are public constants so other code can refer to them; the other tab names
        /// appear only as literals in the switch.
        /// </summary>
        public const string TAB_ACCOUNT = "tabAccount";
        public const string TAB_SUBSCRIPTION = "tabSubscription";
        public const string TAB_DOWNLOAD = "tabDownload";
        public const string TAB_CLOUD = "tabCloud";

        /// <summary>
        /// Each call creates a fresh view. An unknown name is logged as an error and yields null,
        /// leaving the tab with no content.
        /// </summary>
        protected override object GetTabContent(string tabName)
        {
            switch (tabName)
            {
                case "tabGeneral":
                    return new GeneralView();
                case TAB_ACCOUNT:
                    return new UserAccountView();
                case "tabSensors":
                    return new Bike.BikeEditView();
                case TAB_DOWNLOAD:
                    return new Download.DownloadView();
                case TAB_CLOUD:
                    return new CloudView();
                case TAB_SUBSCRIPTION:
                    return new SubscriptionView();
                case "tabAbout":
                    return new AboutView();
                default:
                    alroVel.dravivioLogger.GetLogger(this).Error("Unknown tabName=" + tabName);
                    return null;
            }
        }
    }
}
