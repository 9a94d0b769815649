using System;

using AiUnity.Common.InternalLog;
using AiUnity.NLog.Core.Config;
using AiUnity.NLog.Core.LayoutRenderers;
using AiUnity.NLog.Core.LayoutRenderers.Wrappers;
using AiUnity.NLog.Core;
using AiUnity.Common.Attributes;
using AiUnity.Common.Log;

namespace PeldaRia.Logging
{
    /// <summary>
    /// A wrapper renderer that outputs its inner layout only when the log event carries an exception.
    /// </summary>
    [LayoutRenderer("onexception", false)]
    [ThreadAgnostic]
    public sealed class OnExceptionLayoutRendererWrapper : WrapperLayoutRendererBase
    {
        /// <inheritdoc />
        protected override string RenderInner(LogEventInfo logEvent)
        {
            // The inner layout is rendered only when an exception is present. Otherwise this
            // returns an empty string.
            return logEvent.Exception != null ? base.RenderInner(logEvent) : string.Empty;
        }

        /// <inheritdoc />
        protected override string Transform(string text)
        {
            // Identity transform: the inner text passes through unchanged.
            return text;
        }
    }
}
