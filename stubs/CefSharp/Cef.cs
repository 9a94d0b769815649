// Stands in for CefSharp's global start and settings (Cef, CefSettings, LogSeverity, BrowserSettings).
// There is no Chromium engine here: starting and shutting down have nothing to do.
namespace CefSharp
{
    public enum LogSeverity
    {
        Default,
        Disable
    }

    public class CefSettings
    {
        public string CachePath { get; set; }

        public string LogFile { get; set; }

        public LogSeverity LogSeverity { get; set; }
    }

    public class BrowserSettings
    {
        public string AcceptLanguageList { get; set; }
    }

    public static class Cef
    {
        public static bool Initialize(CefSettings settings)
        {
            return true;
        }

        public static void Shutdown()
        {
        }
    }
}
