/*
 * An NLog target registered as "SydenorFile". It appends each rendered event as one line to a file
 * whose path is itself a layout, rendered per event, and by default lies under Unity's persistent
 * data path.
 */
using System;
using System.IO;
using AiUnity.NLog.Core;
using AiUnity.NLog.Core.Layouts;
using AiUnity.NLog.Core.Targets;

namespace PeldaRia.Logging
{
    /// <summary>
    /// Log to a file; its name may be given by the -arlogfile argument.
    /// </summary>
    [Target("SydenorFile")]
    public class SydenorFileTarget : TargetWithLayout
    {
        /// <summary>
        /// Serializes the create and append steps when several threads log at once.
        /// </summary>
        private readonly object sync = new object();

        public SydenorFileTarget()
        {
            this.Layout = "${longdate} [${level}] ${logger}: ${message}${onexception:inner=${newline}${exception:format=tostring}}";
            this.FileName = "${unityapp:Variable=persistentDataPath}/Logs/SydenorAR.log";
        }

        public Layout FileName { get; set; }

        protected override void Write(LogEventInfo logEvent)
        {
            string path = this.FileName.Render(logEvent);
            lock (sync)
            {
                // The directory is created on every write, so lines still land if it is deleted
                // while running.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                File.AppendAllText(path, this.Layout.Render(logEvent) + Environment.NewLine);
            }
        }
    }
}
