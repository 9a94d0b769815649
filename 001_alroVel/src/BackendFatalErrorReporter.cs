/*
 * Logs every disk access failure but publishes a message to the user only on the first call in the
 * process; fatal chooses the Fatal level over Error.
 */
using System.Reflection;
using alroVel.Message;

namespace alroVel
{
    /// <summary>
    /// Tells the user (once) that the backend cannot work with its data folder.
    /// </summary>
    public static class BackendFatalErrorReporter
    {
        private static readonly log4net.ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());
        /// <summary>
        /// Set on the first report and never cleared.
        /// </summary>
        private static bool diskAccessFailReported;

        public static void DiskAccessFail(bool fatal)
        {
            log.Error("Disk access failed, data dir: " + dravivioApplicationBackendConfig.DataDirName);
            // Logging comes before this check, so repeated failures are still logged.
            if (diskAccessFailReported)
            {
                return;
            }
            diskAccessFailReported = true;
            dravivioApplicationBackend.PublishMessageLastInstance(alroVelMessage.CreateWithLink(
                fatal ? alroVelMessageLevel.Fatal : alroVelMessageLevel.Error,
                "The application cannot write to its data folder " + dravivioApplicationBackendConfig.DataDirName + ".",
                dravivioSupportLinks.FILE_PERMISSIONS_URL));
        }
    }
}
