// Stands in for GoogleAnalyticsTracker.Core.TrackerParameters: the hits (exception, event, screen view) and the
// parameters every hit carries.
namespace GoogleAnalyticsTracker.Core.TrackerParameters.Interface
{
    public interface IGeneralParameters
    {
        string ApplicationName { get; set; }
        string ApplicationVersion { get; set; }
        string UserLanguage { get; set; }
        string UserId { get; set; }
        string CustomDimension1 { get; set; }
    }
}

namespace GoogleAnalyticsTracker.Core.TrackerParameters
{
    using GoogleAnalyticsTracker.Core.TrackerParameters.Interface;

    public abstract class GeneralParameters : IGeneralParameters
    {
        public string ApplicationName { get; set; }
        public string ApplicationVersion { get; set; }
        public string UserLanguage { get; set; }
        public string UserId { get; set; }
        public string CustomDimension1 { get; set; }
    }

    public class ExceptionTracking : GeneralParameters
    {
        public string Description { get; set; }
        public bool? IsFatal { get; set; }
    }

    public class EventTracking : GeneralParameters
    {
        public string Category { get; set; }
        public string Action { get; set; }
        public string Label { get; set; }
        public long? Value { get; set; }
        public bool? NonInteractionHit { get; set; }
    }

    public class ScreenviewTracking : GeneralParameters
    {
        public string ScreenName { get; set; }
        public string ScreenResolution { get; set; }
        public string ScreenColors { get; set; }
        public string ViewportSize { get; set; }
    }
}
