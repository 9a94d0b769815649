/*
 * Acts in the running process when another process passes it a command line. Ping logs the
 * arguments, brings the main window forward through user32's SwitchToThisWindow, and, when more
 * than the program path was given, parses them and opens a workout import if one was named.
 * AppIpc's server creates a new instance for each call, and its client subclass overrides Ping to
 * send the arguments over the pipe instead.
 */
using Caliburn.Micro;
using alroVel;
using log4net;
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using EvriNia.Container;
using EvriNia.Workouts;

namespace EvriNia
{
    public class IpcHandler : System.MarshalByRefObject
    {
        private static log4net.ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());

        [DllImport("USER32.dll")]
        public static extern void SwitchToThisWindow(IntPtr hWnd, bool fAltTab);

        public virtual void Ping(string[] args)
        {
            log.Info("Ping with args: " + (args == null ? "" : string.Join(" ", args)));
            BringToFront();
            ParseArgs(args);
        }

        private void BringToFront()
        {
            //http://msdn.microsoft.com/en-us/library/windows/desktop/ms633515(v=vs.85).aspx
            var mainHwnd = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
            SwitchToThisWindow(mainHwnd, true);
        }

        private void ParseArgs(string[] args)
        {
            // Element 0 is the program path, so a length of 1 means no real arguments were passed.
            if (args.Length <= 1)
                return;

            CommandLineParser parser = new CommandLineParser();
            parser.ParseArgs(args);

            ShowWorkoutImport(parser);
        }

        private void ShowWorkoutImport(CommandLineParser cmdParser)
        {
            var importFileName = cmdParser.WorkoutImport;

            if (importFileName == null)
                return;

            WorkoutImportStarter starter;
            try
            {
                starter = IoC.Get<WorkoutImportStarter>();
            }
            catch (InvalidOperationException) // Service not available yet
            {
                return;
            }

            starter.ShowWorkoutImport(importFileName);
        }
    }
}
