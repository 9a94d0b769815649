/*
 * Sets up and tears down the CefSharp browser engine around a given cache directory. The
 * constructor fixes the settings and turns CEF logging on only when debug logging is enabled.
 * Configure deletes any old cache synchronously and then initializes Cef. ShutDown shuts Cef down,
 * runs pending finalizers and deletes the cache on a background task. Failures to delete the cache
 * are logged, not thrown.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using CefSharp;
using alroVel;
using alroVel.Logging;
using EvriNia.Helper;

namespace EvriNia.Container
{
    class CefSharpConfig
    {
        private static readonly log4net.ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());
        private CefSettings _settings = new CefSettings();

        internal CefSharpConfig(string cachePath)
        {
            _settings.CachePath = cachePath;
            // CEF logging is off by default; debug mode turns it on and writes to a "_cef.log"
            // file in the app's log directory.
            _settings.LogSeverity = LogSeverity.Disable;

            if (log.IsDebugEnabled)
            {
                _settings.LogFile = Path.Combine(dravivioLogger.LogDir, dravivioLogger.LogFilePrefix + "_cef.log");
                _settings.LogSeverity = LogSeverity.Default;
            }
        }

        internal void Configure()
        {
            log.Debug("Configure Start");
            // Deleting before Cef.Initialize means the engine starts with an empty cache
            // directory.
            ClearCache(true);
            Cef.Initialize(_settings);
            log.Debug("Configure End");
        }

        internal void ShutDown()
        {
            Cef.Shutdown();
            // Forces a collection and waits for finalizers, so objects released by the shutdown
            // are finalized before the cache folder is deleted.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            ClearCacheAsync();
        }

        internal void ClearCacheAsync()
        {
            // The task is not returned or awaited; any failure is caught and logged inside
            // ClearCache.
            Task.Run(() => ClearCache(false));
        }

        internal void ClearCache(bool wait)
        {
            var cacheDir = _settings.CachePath;
            // With no cache path set there is nothing to delete.
            if (string.IsNullOrEmpty(cacheDir))
            {
                return;
            }
            try
            {
                if (!Directory.Exists(cacheDir))
                {
                    return;
                }
                Directory.Delete(cacheDir, true);
                if (wait)
                {
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
            }
            catch (Exception ex)
            {
                // The flag passed to NoLogGAProperty is true only for IOException or
                // UnauthorizedAccessException; every failure is still written to the log.
                using (new NoLogGAProperty((ex is IOException || ex is UnauthorizedAccessException)))
                {
                    log.Error("Cannot delete browser cache dir.", ex);
                }
            }
        }


        internal static BrowserSettings CreateBrowserSettings()
        {
            // For example, current language "de" gives "de,en-US,en", while "en" keeps "en-US,en".
            string acceptLanguageList = "en-US,en"; //all browsers
            string lang = CultureHelper.CurrentSupportedLang;
            if (lang != "en")
            {
                acceptLanguageList = string.Format("{0},{1}", lang, acceptLanguageList);
            }
            return new BrowserSettings()
            {
                AcceptLanguageList = acceptLanguageList
            };
        }
    }
}
