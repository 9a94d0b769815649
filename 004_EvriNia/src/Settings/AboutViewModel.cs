/*
 * Backs the About page. On construction it resolves the dialog service from the Caliburn IoC
 * container and turns the configured app version into a display string. Its public methods start
 * an explicit update check, open web or mail links through OpenUriHelper, or show the open-source
 * notice in an OK dialog.
 */
using Sydenor.Translations;
using System.Linq;
using alroVel;
using EvriNia.Controls;
using EvriNia.Helper;
using EvriNia.Updater;

namespace EvriNia.Settings
{
    public class AboutViewModel : Caliburn.Micro.ViewAware
    {
        private string _version;
        private readonly DialogService _dialogService;

        public string Version 
        {
            get { return _version; }
            set {
                _version = value;
                NotifyOfPropertyChange("Version");
            }
        }

        public AboutViewModel()
        {
            _dialogService = Caliburn.Micro.IoC.Get<DialogService>();

            Version = VersionToHuman(dravivioApplicationBackendConfig.AppVersion);
        }

        public void CheckForUpdates()
        {
           
            // Each check builds a new Updater in ExplicitCheck mode and keeps no reference to it.
            Updater.Updater updater = new Updater.Updater(UpdateMode.ExplicitCheck);
            updater.CheckForUpdate();
        }

        public void OpenWwwSydenor()
        {
            OpenUriHelper.OpenVTWeb();
        }

        public void OpenFAQs()
        {
            OpenUriHelper.Open("https://help.vendor.example/faq");
        }

        public void OpenContactUs()
        {
            OpenUriHelper.Open("mailto:support@vendor.example");
        }

        public void OpenOss()
        {
            AboutOss view = new AboutOss();
            _dialogService.ShowOkDialog(view, Resources.txtAboutOss);
        }

        public static string VersionToHuman(string version)
        {
            if (string.IsNullOrEmpty(version))
            {
                return version;
            }

            // The split limit of 5 puts any text after the fourth dot into the fifth item, which
            // is never used. For example, "1.2.3.4.5.6" gives "1.2.3 build 4".
            string[] items = version.Split(new [] { '.' }, 5);
            string human = string.Join(".", items.Take(3));
            if (items.Length >= 4)
            {
                human += " build " + items[3];
            }
            return human;
        }
    }
}
