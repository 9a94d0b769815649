/*
 * Launches and stops the AR client executable. The constructor prepares a Process whose path comes
 * from the ini setting, resolved relative to the assembly, and hooks its exit event. Start turns
 * the Arg properties into a command line, so they must be set first. Stop tries a window close,
 * then a kill. The exit handler runs once, disposes the process and raises Exited.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using alroVel;
using alroVel.Threading;
using log4net;
using EvriNia.Helper;
using EvriNia.Properties;

namespace EvriNia.AR
{
    public class ARProcess
    {
        private static readonly ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());

        private readonly Process process;
        private readonly ProcessStartInfo startInfo;
        /// <summary>
        /// Set once the exit handler has run and the process object is disposed.
        /// </summary>
        private AtomicBool disposed;
        
        /// <summary>
        /// -1 means no adapter argument is passed.
        /// </summary>
        public int ArgAdapter { get; set; } = -1;
        public bool ArgFullScreen { get; set; } = true;

        public ARProcess()
        {
            var path = AssemblyInfoHelper.GetPathRelativeToAssembly(SydenorIni.ARExe);
            startInfo = new ProcessStartInfo(path)
            {
                WindowStyle = ProcessWindowStyle.Maximized
            };
            process = new Process
            {
                StartInfo = startInfo,
                EnableRaisingEvents = true
            };
            process.Exited += Process_Exited;
        }

        public int ArgPort { get; set; }
        public bool ArgRouteTest { get; set; }
        public string ArgLogFilePath { get; set; }

        /// <summary>
        /// Event handler for connection closed event, eg. after SydenorAR.exe process closed. 
        /// </summary>
        public event EventHandler Exited;

        public void Start()
        {
            // Example: adapter 1, fullscreen, port 4540, no log, no route test gives "-adapter 1
            // -screen-fullscreen 1 -app-port 4540 -routetest 0".
            var args = new List<string>();
            if (ArgAdapter >= 0)
            {
                args.Add($"-adapter {ArgAdapter}");
            }
            args.Add($"-screen-fullscreen {(ArgFullScreen ? 1 : 0)}");
            args.Add($"-app-port {ArgPort}");
            if (!string.IsNullOrEmpty(ArgLogFilePath))
            {
                // Quoted so a log path containing spaces stays a single argument.
                args.Add($"-arlogfile \"{ArgLogFilePath}\"");
            }
            args.Add($"-routetest {(ArgRouteTest ? 1 : 0)}");
            startInfo.Arguments = string.Join(" ", args);
            if (log.IsDebugEnabled)
            {
                log.Debug($"Start: {startInfo.FileName} {startInfo.Arguments}");
            }
            StartProcessHelper.Start(process);
        }

        public void Stop()
        {
            if (disposed.Value)
            {
                // Already closed.
                return;
            }
            try
            {
                if (process.HasExited)
                {
                    return;
                }
                // First try soft close.
                if (process.CloseMainWindow() && process.WaitForExit((int)TimeSpan.FromSeconds(3).TotalMilliseconds))
                {
                    return;
                }
                // Kill anyway.
                try
                {
                    process.Kill();
                }
                catch (Win32Exception ex)
                {
                    log.Warn($"Kill process failed: {ex.Message}");
                }
            }
            catch (ObjectDisposedException ex)
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug($"process already disposed: {ex.Message}");
                }
            }
            catch (InvalidOperationException ex)
            {
                log.Warn($"Process close failed: {ex.Message}");
            }
            catch (Exception ex)
            {
                log.Error("Stopping process failed.", ex);
            }
        }

        private void Process_Exited(object sender, EventArgs e)
        {
            // GetAndSet lets only the first exit notification dispose the process and raise
            // Exited.
            if (disposed.GetAndSet(true))
            {
                return;
            }
            log.Debug("AR Unity process exited.");
            process.Dispose();
            Exited?.Invoke(this, null);
        }
    }
}
