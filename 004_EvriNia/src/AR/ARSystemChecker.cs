/*
 * Checks that the system can run AR before a ride starts. Only the video codec check is done: it
 * looks for the Windows Media feature registry value. A positive result is cached in a static flag
 * for the rest of the process. If the value is missing, a dialog lets the user continue or cancel.
 */
using System;
using System.Reflection;
using Caliburn.Micro;
using alroVel;
using log4net;
using EvriNia.Controls;
using EvriNia.Helper;
using EvriNia.Properties;
using EvriNia.Training;

namespace EvriNia.AR
{
    public class ARSystemChecker
    {
        private static readonly log4net.ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());
        /// <summary>
        /// Static, so after one successful check the registry is not read again in this process.
        /// </summary>
        private static bool skipCheckVideoCodecs;

        private readonly DialogService dialogService;

        public ARSystemChecker()
        {
            dialogService = IoC.Get<DialogService>();
        }

        /// <returns>True if check passes, false if is not and no continue.</returns>
        public bool Check()
        {
            return CheckVideoCodecs();
        }

        private bool CheckVideoCodecs()
        {
            if (skipCheckVideoCodecs)
            {
                return true;
            }
            // An empty or missing WindowsMediaVersion value is treated as Media Features not
            // installed.
            if (!string.IsNullOrEmpty(RegistryHelper.HKLM_GetString("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Setup\\WindowsFeatures\\WindowsMediaVersion", string.Empty)))
            {
                skipCheckVideoCodecs = true;
                return true;
            }
            log.Error("No Media Features installed.");
            var action = Properties.Resources.btnContinue.ToUpper();
            var buttons = new[] { Properties.Resources.btnContinue, Properties.Resources.btnCancel };
            var message = UIHelper.CreateHtmlTextBlock(Training.Resources.ARVideoCodecsMissing + " " + StringHelper.HtmlMoreHereLink("http://help.example/desktop-video"));
            // The dialog result is compared with the upper-cased Continue label; any other result,
            // such as Cancel, returns false.
            return dialogService.ShowMessageDialog(buttons, message, Training.Resources.ARSystemCheckTitle) == action;
        }
    }
}
