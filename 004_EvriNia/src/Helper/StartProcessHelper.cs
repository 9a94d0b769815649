/*
 * Starts external processes, logs a failed start with its file name and arguments, and rethrows it
 * as a VTException with a localized message. The overloads build on each other: a relative path is
 * resolved against the assembly, wrapped in a ProcessStartInfo, then in a Process, and that
 * Process is started.
 */
using alroVel;
using log4net;
using log4net.Repository.Hierarchy;
using System;
using System.Diagnostics;
using System.Reflection;
using EvriNia.Properties;

namespace EvriNia.Helper
{
	public class StartProcessHelper
	{
		static log4net.ILog log = dravivioLogger.GetLogger(MethodInfo.GetCurrentMethod());

		public static bool Start(Process process)
		{
			if (process == null)
				throw new ArgumentNullException(nameof(process));

			try
			{
				// Returns what Process.Start returns, which can be false when no new process was
				// started.
				return process.Start();
			}
			catch (Exception e)
			{
				ProcessStartInfo psi = process.StartInfo;
				string info = "Cannot start process, path: " + psi.FileName + ", args: " + psi.Arguments;

				log.Error(info, e);
				throw new VTException(string.Format(Resources.errProcessStart, psi.FileName), e);
			}
		}

		public static Process Start(ProcessStartInfo startInfo)
		{
			Process process = new Process
			{
				StartInfo = startInfo ?? throw new ArgumentNullException(nameof(startInfo))
			};

			// The bool result is dropped here, so the Process is returned even when Start gave
			// false.
			Start(process);
			return process;
		}

		public static void StartAbsolute(string path, string args = null)
		{
			Start(new ProcessStartInfo(path, args));
		}

		public static void StartRelative(string path)
		{
			path = AssemblyInfoHelper.GetPathRelativeToAssembly(path);
			StartAbsolute(path);
		}
	}
}
