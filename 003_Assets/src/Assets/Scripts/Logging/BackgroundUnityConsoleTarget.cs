/*
 * Provides a logging target that renders each event through its layout and sends the text to the
 * Unity console, choosing Log, LogWarning or LogError by level. The constructor installs a
 * colour-tagged default layout. A fatal event can also pause the editor and throw when the log
 * manager's assertion setting is on.
 */
using System.ComponentModel;
using AiUnity.NLog.Core;
using AiUnity.NLog.Core.Common;
using AiUnity.NLog.Core.Config;
using AiUnity.NLog.Core.Layouts;
using AiUnity.NLog.Core.Targets;
using AiUnity.Common.Extensions;
using AiUnity.Common.InternalLog;
using AiUnity.Common.Attributes;
using AiUnity.Common.Log;

namespace PeldaRia.Logging
{
    /// <summary>
    /// Log to Unity Console
    /// </summary>
    [Target("BackgroundUnityConsole")]
    public class BackgroundUnityConsoleTarget : TargetWithLayout
    {
        /// <summary>
        /// Layout default.
        /// </summary>
        private const string LayoutDefault = "<color=olive>" +
                                             "[${level}] ${callsite}" +
                                             "</color>${newline}<color=black>" +
                                             "${message}" +
                                             "</color>${newline}<color=red>" +
                                             "${exception}" +
                                             "</color>";

        /// <summary>
        /// Gets or sets the layout.
        /// </summary>
        /// <value>The layout.</value>
        [RequiredParameter]
        [DefaultValue(LayoutDefault)]
        [Display("Layout", "Specifies the layout and content of log message.  The + icon will present a list of variables that can be added.  For the Unity Console all excepted xml formating can be used (http://docs.unity3d.com/Manual/StyledText.html)", false, -100)]
        [UnityEngine.Scripting.Preserve]
        public override Layout Layout { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="BackgroundUnityConsoleTarget"/> class.
        /// </summary>
        public BackgroundUnityConsoleTarget()
        {
            // Assigning the default string means the target renders something even when the
            // configuration supplies no layout; the string is converted to a Layout.
            this.Layout = LayoutDefault;
        }

        /// <summary>
        /// Writes the specified logEvent.
        /// </summary>
        /// <param name="logEvent">The logging event.</param>
        protected override void Write(LogEventInfo logEvent)
        {
            // The event is rendered once up front, so the same text goes to whichever console call
            // is chosen below.
            string logMessage = this.Layout.Render(logEvent);

            // Trace, Info and Debug events all go to the plain console log.
            if (logEvent.Level.Has(LogLevels.Trace) || logEvent.Level.Has(LogLevels.Info) || logEvent.Level.Has(LogLevels.Debug))
            {
                UnityEngine.Debug.Log(logMessage);
            }
            else if (logEvent.Level.Has(LogLevels.Warn))
            {
                UnityEngine.Debug.LogWarning(logMessage);
            }
            else
            {
                // Any level not matched above, such as Error or Fatal, is reported as an error.
                UnityEngine.Debug.LogError(logMessage);

                if (logEvent.Level.Has(LogLevels.Fatal) && NLogManager.Instance.AssertException)
                {
                    // Pausing the editor first lets the state be inspected before the exception
                    // unwinds out of Write, carrying the rendered text and the event's exception.
                    UnityEngine.Debug.Break();
                    throw new AssertException(logMessage, logEvent.Exception);
                }
            }
        }
    }
}
