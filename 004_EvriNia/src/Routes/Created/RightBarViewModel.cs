/*
 * Drives a side bar that holds two filter settings and launches an external route editor. Changing
 * MyRoutes or SortedBy to a new value raises a property change and then calls the
 * FilterChangedAction callback, so the owner can re-run its filter. OpenRouteEditor gets the
 * editor path from GetRouteEditorPath. That method tries the saved setting, then three known
 * install names, then asks the user through DialogService to pick a file, and saves the pick.
 */
using Caliburn.Micro;
using alroVel;
using System;
using EvriNia.Controls;
using EvriNia.Helper;
using EvriNia.Main;
using EvriNia.Properties;

namespace EvriNia.Routes.Created
{
    public class RightBarViewModel : SubscribedViewModelBase
    {
        private readonly DialogService _dialogService;

        /// <summary>
        /// Write-only callback set by the owner; it may stay null, in which case Filter does
        /// nothing.
        /// </summary>
        public Action FilterChangedAction
        {
            private get;
            set;
        }

        /// <summary>
        /// Starts true; the setter skips equal values, so assigning the same value neither notifies
        /// nor filters.
        /// </summary>
        private bool _myRoutes = true;
        public bool MyRoutes
        {
            get
            {
                return _myRoutes;
            }
            set
            {
                if (_myRoutes == value)
                    return;

                _myRoutes = value;
                NotifyOfPropertyChange("MyRoutes");

                Filter();
            }
        }

        private SortedBy _sortedBy;
        public SortedBy SortedBy
        {
            get
            {
                return _sortedBy;
            }
            set
            {
                if (_sortedBy == value)
                    return;

                _sortedBy = value;
                NotifyOfPropertyChange("SortedBy");

                Filter();
            }
        }

        public RightBarViewModel(DialogService dialogService)
        {
            _dialogService = dialogService;
            // Assigned to the field, not the property, so construction raises no change notice and
            // runs no filter.
            _sortedBy = SortedBy.Name;
        }

        public void OpenRouteEditor()
        {
            string fileName = GetRouteEditorPath();

            if (string.IsNullOrEmpty(fileName)) return;

            // The hide notification is published before the start attempt, so it is sent even when
            // starting fails.
            _messenger.PublishOnUIThread(NotificationMessage.Hide(this, true));

            try
            {
                StartProcessHelper.StartAbsolute(fileName);
            }
            catch (EvriNia.VTException exc)
            {
                // Only a VTException becomes an error notification; any other exception from the
                // start leaves this method.
                _messenger.PublishOnUIThread(EvriNia.Main.NotificationMessage.Error(exc.Message, this, false));
            }
        }

        public string GetRouteEditorPath()
        {
            // A stored path is returned as is, without checking that the file still exists.
            string fileName = EvriNia.Properties.Settings.Default.RouteEditorFileName;
            if (!string.IsNullOrEmpty(fileName))
                return fileName;

            string[] names1 = { @"GalleVel\EvriNia Editor\EvriNia RouteEditor.exe", @"GalleVel\EvriNia\TalroDorUnivet.exe", @"GalleVel\UniVET System 3\TalroDorUnivet.exe" };

            fileName = null;
            // Names are tried in array order and the first one found wins.
            foreach (string appName in names1)
            {
                fileName = alroVel.AssemblyInfoHelper.FindInstalledApp(appName);
                if (fileName != null)
                    return fileName;
            }

            // The message names where the first candidate would sit under the 32-bit Program Files
            // folder; a false result means the user chose download or close.
            if (!DownloadOrChangeLocationDialog(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\" + names1[0]))
                return null;

            fileName = _dialogService.OpenExeDialog();
            if (string.IsNullOrEmpty(fileName))
                return null;

            // Storing the pick makes later calls return from the first check.
            Properties.Settings.Default.RouteEditorFileName = fileName;

            return fileName;
        }

        protected override void DoLoad()
        {
            base.DoLoad();
        }

        private void Filter()
        {
            FilterChangedAction?.Invoke();
        }

        private bool DownloadOrChangeLocationDialog(string fileName)
        {
            string download = Resources.btnEditorDownload;
            string change = Properties.Resources.btnChooseFile;

            string result = _dialogService.ShowMessageDialog(new string[]
            {
                download, change, Properties.Resources.btnClose
            }, string.Format(Resources.txtEditorNotFound, fileName), Resources.txtEditorNotFoundTitle);

            // The dialog returns the caption of the clicked button, so the choice is found by
            // comparing captions. Only "choose file" yields true; download also opens a web page,
            // and close or any other result yields false.
            if (result == change)
                return true;

            if (result == download)
                OpenUriHelper.Open("https://bit.do/vt-create-route");

            return false;
        }
    }
}
