using System;
using System.Globalization;
using System.Windows;
using alroVel.Logging.GA;

namespace EvriNia
{
    /// <summary>
    /// The application and display the analytics report.
    /// </summary>
    public class GAWpfEnvironment : IGATrackerEnvironment
    {
        public string AppName
        {
            get { return "Sydenor"; }
        }

        public string AppVersion { get; set; }

        public string CharacterSet
        {
            get { return "UTF-8"; }
        }

        public string LanguageCode
        {
            get { return CultureInfo.CurrentUICulture.Name; }
        }

        public uint ScreenColorDepth
        {
            // A fixed value, not read from the display.
            get { return 32; }
        }

        public uint ScreenHeight
        {
            // Primary screen only, in WPF's device-independent units.
            get { return (uint)SystemParameters.PrimaryScreenHeight; }
        }

        public uint ScreenWidth
        {
            get { return (uint)SystemParameters.PrimaryScreenWidth; }
        }

        public uint ViewportHeight
        {
            // Zero when there is no application or main window yet.
            get { return (uint)Math.Max(0, Application.Current?.MainWindow?.ActualHeight ?? 0); }
        }

        public uint ViewportWidth
        {
            get { return (uint)Math.Max(0, Application.Current?.MainWindow?.ActualWidth ?? 0); }
        }
    }
}
