// Stand-in for AiUnity.NLog's configuration, targets, layouts and layout renderers: hands on to NLog's.
using System;
using System.Text;
using AiUnity.NLog.Core.Layouts;

namespace AiUnity.NLog.Core.Config
{
    public class LoggingConfiguration
    {
        internal global::NLog.Config.LoggingConfiguration NLogConfiguration { get; set; }

        public global::NLog.Targets.Target FindTargetByName(string name) => NLogConfiguration.FindTargetByName(name);
    }

    /// <summary>Reads the configuration from a file, or from the XML text itself when given one.</summary>
    public class XmlLoggingConfiguration : LoggingConfiguration
    {
        public XmlLoggingConfiguration(string fileOrXml, object ignoreErrors)
        {
            _ = NLogManager.Instance;
            NLogConfiguration = fileOrXml.TrimStart().StartsWith("<")
                ? global::NLog.Config.XmlLoggingConfiguration.CreateFromXmlString(fileOrXml)
                : new global::NLog.Config.XmlLoggingConfiguration(fileOrXml);
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class RequiredParameterAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property)]
    public class DefaultParameterAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class ThreadAgnosticAttribute : Attribute { }
}

namespace AiUnity.NLog.Core.Layouts
{
    public abstract class Layout
    {
        public abstract string Render(LogEventInfo logEvent);

        public static implicit operator Layout(string text) => new SimpleLayout(text);
    }

    public class SimpleLayout : Layout
    {
        private readonly global::NLog.Layouts.SimpleLayout layout;

        public SimpleLayout(string text)
        {
            layout = new global::NLog.Layouts.SimpleLayout(text);
        }

        public override string Render(LogEventInfo logEvent) => layout.Render(logEvent.Event);
    }
}

namespace AiUnity.NLog.Core.Targets
{
    [AttributeUsage(AttributeTargets.Class)]
    public class TargetAttribute : Attribute
    {
        public TargetAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    public abstract class TargetWithLayout : global::NLog.Targets.Target
    {
        public virtual Layout Layout { get; set; }

        protected sealed override void Write(global::NLog.LogEventInfo logEvent) => Write(new LogEventInfo(logEvent));

        protected abstract void Write(LogEventInfo logEvent);
    }
}

namespace AiUnity.NLog.Core.LayoutRenderers
{
    [AttributeUsage(AttributeTargets.Class)]
    public class LayoutRendererAttribute : Attribute
    {
        public LayoutRendererAttribute(string name, bool isWrapper) { Name = name; }
        public string Name { get; }
    }

    public abstract class LayoutRenderer : global::NLog.LayoutRenderers.LayoutRenderer
    {
        protected sealed override void Append(StringBuilder builder, global::NLog.LogEventInfo logEvent) => Append(builder, new LogEventInfo(logEvent));

        protected abstract void Append(StringBuilder builder, LogEventInfo logEvent);
    }
}

namespace AiUnity.NLog.Core.LayoutRenderers.Wrappers
{
    public abstract class WrapperLayoutRendererBase : global::NLog.LayoutRenderers.Wrappers.WrapperLayoutRendererBase
    {
        protected sealed override string RenderInner(global::NLog.LogEventInfo logEvent) => RenderInner(new LogEventInfo(logEvent));

        protected virtual string RenderInner(LogEventInfo logEvent) => base.RenderInner(logEvent.Event);
    }
}
