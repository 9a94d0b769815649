/*
 * Reads a server version file and, when that file lists a newer version than the running
 * application, asks the user, downloads the installer and asks again. It then launches the
 * installer and shuts the application down. The steps run in order inside CheckForUpdateInner, and
 * each refusal, cancel or failed download returns early. Exceptions from any step are caught in
 * CheckForUpdate, logged and shown as a check error. Modes below Normal fetch the version file
 * without a progress dialog and say nothing when the application is already up to date.
 */
using alroVel;
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Windows;
using System.Diagnostics;
using log4net;
using EvriNia.Helper;
using EvriNia.Properties;

namespace EvriNia.Updater
{
    public class Updater
    {
        private static readonly ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());

        private UpdateMode _mode;

        private readonly string _updateVersionFile = Path.GetTempPath() + "SydenorUpdateInfo.ver";
        private readonly string _installerFile = Path.GetTempPath() + "update_sydenor.exe";

        public Updater(UpdateMode mode)
        {
            Mode = mode;
        }

        public UpdateMode Mode
        {
            get => _mode;
            set => _mode = value;
        }

        public void CheckForUpdate()
        {
            try
            {
                CheckForUpdateInner();
            }
            catch (Exception ex)
            {
                // This catches the incomplete-version-file exception and any error while parsing.
                // The dialog is shown in every mode, including modes below Normal.
                log.Error("CheckForUpdate failed.", ex);
                new UpdateMessageDlg(Resources.checkError).ShowDialog();
            }
        }

        private void CheckForUpdateInner()
        {
            Downloading downDlg;
            var url = SydenorIni.UpdaterUrl;
            if (Mode < UpdateMode.Normal)
            {
                // Quiet path: a plain synchronous download with no dialog. A web failure is logged
                // and ends the check with no message.
                try
                {
                    WebClient client = new WebClient();
                    client.DownloadFile(url, _updateVersionFile);
                }
                catch (WebException webEx)
                {
                    alroVel.dravivioLogger.GetLogger(this).Warn("Downloading failed", webEx);
                    return;
                }
            }
            else
            {
                downDlg = new Downloading(url, _updateVersionFile);
                downDlg.Description = Resources.checkingNewVersion;
                // Anything other than true from the dialog means a cancel or a failure, and
                // Cancelled tells the two apart for the message.
                if (downDlg.ShowDialog() != true)
                {
                    if (downDlg.Cancelled)
                    {
                        new UpdateMessageDlg(Resources.checkingCancelled).ShowDialog();
                    }
                    else
                    {
                        new UpdateMessageDlg(Resources.checkError).ShowDialog();
                    }

                    return;
                }
            }

            var info = ParseVersionFile(_updateVersionFile);

            // A file missing its version or url throws here, and CheckForUpdate turns that into
            // the check-error message.
            if (info == null || !info.IsComplete)
            {
                throw new ApplicationException("Server version file incomplete.");
            }

            var currentVersion = dravivioApplicationBackendConfig.AppVersion;
            // Only a strictly newer server version goes on. For example, server 2.10 against
            // running 2.9 compares greater than zero because the parts are compared as numbers.
            // Equal or older versions stop here.
            if (VersionComparer.Compare(info.Version, currentVersion) <= 0)
            {
                if (Mode >= UpdateMode.Normal)
                {
                    new UpdateMessageDlg(Resources.uptodate).ShowDialog();
                }

                return;
            }

            bool update = false;

            // Dispatcher.Invoke runs the dialog on the UI thread and waits for it to finish, so
            // update is set before the check below.
            Application.Current.Dispatcher.Invoke(() =>
            {
                UpdateConfirmDlg dlg = new UpdateConfirmDlg(Resources.newerVersion);
                dlg.Notes = info.Description;
                update = dlg.ShowDialog() == true;
            });

            if (!update)
            {
                return;
            }

            Application.Current.Dispatcher.Invoke(() =>
            {
                downDlg = new Downloading(info.Url, _installerFile);
                downDlg.Description = Resources.downloadingInstaller;
                update = downDlg.ShowDialog() == true;
                if (!update)
                {
                    if (downDlg.Cancelled)
                    {
                        new UpdateMessageDlg(Resources.downloadingCancelled).ShowDialog();
                    }
                    else
                    {
                        new UpdateMessageDlg(Resources.downloadingError).ShowDialog();
                    }
                }
            });

            if (!update)
            {
                return;
            }

            Application.Current.Dispatcher.Invoke(() =>
            {
                UpdateConfirmDlg confirmDlg = new UpdateConfirmDlg(Resources.installQuestion);
                update = confirmDlg.ShowDialog() == true;
            });

            if (!update)
            {
                return;
            }

            // The installer is started before shutdown is requested. app is read once, so the null
            // check and the Shutdown call use the same instance.
            Process.Start(_installerFile);
            var app = Application.Current;
            app?.Dispatcher.Invoke(() => app.Shutdown());
        }

        private VersionFileInfo ParseVersionFile(string file)
        {
            // Format read: "key: value" lines up to a description key, then one skipped line, then
            // a default description that ends at the first line starting with #. An optional
            // section headed by # and the current language code follows, and it replaces the
            // default.
            VersionFileInfo info = new VersionFileInfo();
            using (StreamReader reader = File.OpenText(file))
            {
                string line = null;
                bool found = false;
                // Keys match case-insensitively, and reading key lines stops at description. If
                // the file ends first, the info is returned with Description left null.
                while (!found && ((line = reader.ReadLine()) != null))
                {
                    ParseLine(line, out string key, out string value);
                    if (string.IsNullOrEmpty(key))
                    {
                        continue;
                    }

                    switch (key.ToLowerInvariant())
                    {
                        case ("version"):
                            info.Version = value;
                            break;
                        case ("url"):
                            info.Url = value;
                            break;
                        case ("description"):
                            found = true;
                            break;

                    }
                }

                if (!found)
                {
                    return info;
                }

                // empty comments line
                reader.ReadLine();
                info.Description = ReadDescription(reader, ref line);

                // The scan starts from the # line that ended the default text, so that line is
                // checked too. For example, if the language code is de, a line starting #de makes
                // the text after it, up to the next # line, the description.
                var langLine = "#" + CultureHelper.CurrentSupportedLang;
                while (line != null && !line.StartsWith(langLine))
                {
                    line = reader.ReadLine();
                }

                // If no matching section is found, line is null and the default description stays.
                if (line != null)
                {
                    info.Description = ReadDescription(reader, ref line);
                }
            }

            return info;
        }

        private static void ParseLine(string line, out string key, out string value)
        {
            key = null;
            value = null;
            // Only the first colon splits, so a value may itself contain colons. pos <= 0 rejects
            // lines with no colon or with nothing before it, which leaves key null so the caller
            // skips them.
            var pos = line.IndexOf(":");
            if (pos <= 0)
            {
                return;
            }

            key = line.Substring(0, pos).Trim();
            value = line.Substring(pos + 1).Trim();
        }

        private static string ReadDescription(StreamReader reader, ref string line)
        {
            var desc = "";
            // Each line keeps a trailing newline, so a two-line description ends with a newline.
            // line is left on the # line or null, and ParseVersionFile uses it to keep scanning.
            while ((line = reader.ReadLine()) != null && !line.StartsWith("#"))
            {
                desc += line + Environment.NewLine;
            }

            return desc;
        }
    }
}
