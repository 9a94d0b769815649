/*
 * Builds a diagnostic report as one string with bold, link and line-break HTML tags. It covers app
 * configuration, the logged user with subscription, trial and devices, OS, CPU, graphics, .NET,
 * API proxy, video codecs and DirectShow MPEG-2 decoders. DoLoad starts LoadSystemInfo, which runs
 * GetSystemInfo(false) on a thread-pool task and sets IsProgress around it; the result goes into
 * SystemInfo. Each section method appends to one shared StringBuilder. Every section except
 * ConfigInfo catches its own exceptions and writes an error line through AppendException, so the
 * later sections still run.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using Caliburn.Micro;
using alroVel;
using alroVel.ComponentModel;
using alroVel.Device;
using alroVel.User;
using alroVel.User.Subscription;
using log4net;
using Microsoft.Win32;
using EvriNia.Controls;
using EvriNia.Helper;
using EvriNia.Main.BackendErrors;
using EvriNia.Properties;
using DsGuid = DirectShowLib.DsGuid;
using DsError = DirectShowLib.DsError;
using IFilterMapper2 = DirectShowLib.IFilterMapper2;
using IPropertyBag = DirectShowLib.IPropertyBag;
using FilterMapper2 = DirectShowLib.FilterMapper2;
using Merit = DirectShowLib.Merit;

namespace EvriNia.Settings
{
	public class SystemInfoViewModel : ViewModelBase
	{
		private static readonly log4net.ILog log = dravivioLogger.GetLogger(MethodInfo.GetCurrentMethod());
		private string _systemInfo;
		/// <summary>
		/// Starts true so the view shows progress from construction until the first LoadSystemInfo
		/// finishes.
		/// </summary>
		private bool isProgress = true;
		private readonly dravivioUser _user;
		private readonly DialogService _dialogService;

		public SystemInfoViewModel()
		{
			// The user is captured once here; if LoggedUser is null at this point, UserInfo
			// reports "No user logged in.".
			_user = IoC.Get<dravivioUsersManager>().LoggedUser;
			_dialogService = IoC.Get<DialogService>();
		}

		public string SystemInfo
		{
			get => _systemInfo;
			set
			{
				_systemInfo = value;
				NotifyOfPropertyChange();
			}
		}

		public bool IsProgress
		{
			get => isProgress;
			set
			{
				if (isProgress == value) return;
				isProgress = value;
				NotifyOfPropertyChange();
			}
		}

		protected override void DoLoad()
		{
			base.DoLoad();
			LoadSystemInfo();
		}

		public void OpenSystemProxySettings()
		{
			try
			{
				// Launches the control applet with the argument string shown. Only VTException is
				// caught and shown in an OK dialog; other exceptions propagate.
				StartProcessHelper.StartAbsolute("control", "inetcpl.cpl,,4");
			}
			catch (VTException e)
			{
				_dialogService.ShowOkDialog(e.Message);
			}
		}

		private async void LoadSystemInfo()
		{
			IsProgress = true;
			try
			{
				// GetSystemInfo makes blocking WMI, registry, performance counter and COM calls,
				// so it runs on the thread pool. The await resumes on the calling context before
				// SystemInfo is assigned.
				SystemInfo = await Task.Run(() => GetSystemInfo(false));
			}
			catch (Exception e)
			{
				// On failure SystemInfo keeps its previous value and the error is only logged;
				// finally still clears IsProgress.
				log.Error("GetSystemInfo failed.", e);
			}
			finally
			{
				IsProgress = false;
			}
		}

		/// <summary>
		/// The call order below is the report order. With secret false, as LoadSystemInfo passes,
		/// ConfigInfo stops before the GA Id, API URL and updater URL lines.
		/// </summary>
		public string GetSystemInfo(bool secret)
		{
			var sb = new StringBuilder(2048);
			AppendBold(sb, "App Configuration");
			AppendBr(sb);
			ConfigInfo(sb, secret);
			AppendBr(sb);
			AppendBold(sb, "User Info");
			AppendBr(sb);
			UserInfo(sb);
			AppendBr(sb);
			AppendBold(sb, "OS info");
			AppendBr(sb);
			OsInfo(sb);
			CpuInfo(sb);
			VgaInfo(sb);
			DotNetInfo(sb);
			NetworkInfo(sb);
			AppendBr(sb);
			AppendBold(sb, "Video Codecs");
			AppendBr(sb);
			VideoCodecs(sb);
			AppendBr(sb);
			AppendBold(sb, "MPEG Filters");
			AppendBr(sb);
			DxFilters(sb);
			return sb.ToString();
		}

		private void ConfigInfo(StringBuilder sb, bool secret)
		{
			sb.Append("Version: ").Append(AssemblyInfoHelper.GetInformationalVersion());
			AppendBr(sb);
			sb.Append("Data dir: ");
			// Directory paths are written as links whose href and visible text are both the raw
			// path.
			AppendAHref(sb, $"{dravivioApplicationBackendConfig.DataDir}");
			AppendBr(sb);
			sb.Append("Log dir: ");
			AppendAHref(sb, dravivioLogger.LogDir);
			AppendBr(sb);
			sb.Append("Log config: ").Append(dravivioLogger.ConfigFileName);
			AppendBr(sb);
			sb.Append("Install dir: ").Append(AssemblyInfoHelper.GetEntryAssemblyDir());
			AppendBr(sb);

			// The lines below are written only when secret is true.
			if (!secret) return;

			sb.Append("GA Id: ").Append(Properties.SydenorIni.GAId);
			AppendBr(sb);
			sb.Append("API URL: ").Append(dravivioApplicationBackendConfig.ApiUrl);
			AppendBr(sb);
			sb.Append("Updater URL: ").Append(Properties.SydenorIni.UpdaterUrl);
			AppendBr(sb);
		}

		private void UserInfo(StringBuilder sb)
		{
			try
			{
				if (_user == null)
				{
					sb.Append("No user logged in.");
					AppendBr(sb);

					return;
				}

				sb.Append($"Logged user: {_user.UserName}");
				AppendBr(sb);

				// Subscription
				dravivioUserSubscription subscription = _user.Subscription;
				// Status words are concatenated, so an invalid, expired, offline subscription
				// yields "invalid- expired- offline".
				string status = subscription.IsValid ? "valid" : "invalid";
				if (subscription.IsExpired) status += "- expired";
				if (subscription.IsOffline) status += "- offline";
				if (!subscription.DeviceAllowed) status += "- device not allowed";
				// TotalDays uses the format 0.#, so 2.5 prints as 2.5 and 3.0 prints as 3.
				sb.Append(
					$"Subscription: {subscription.Type} {status}, days: {subscription.RemainingTime.TotalDays:0.#}, last verified: {subscription.LastVerified}");
				AppendBr(sb);

				// Trial
				dravivioUserTrial trial = subscription.Trial;
				status = trial.IsValid ? "valid" : "invalid";
				if (trial.IsExpired) status += "- expired";
				sb.Append($"Trial: {trial.Type} {status}, days: {trial.RemainingTime.TotalDays:0.#}");
				AppendBr(sb);

				dravivioDeviceMainManager deviceManager = _user.DeviceManager;
				if (deviceManager == null)
				{
					sb.Append("User has no DeviceManager.");
					AppendBr(sb);
					return;
				}

				// Writes "none" instead of dereferencing a null Trainer.
				sb.Append($"Trainer type: {(deviceManager.Trainer == null ? "none" : deviceManager.Trainer.TrainerType.ToString())}");
				AppendBr(sb);

				foreach (var device in deviceManager.Devices)
				{
					sb.Append($"Device name: {device.Name}, type: {device.MainType}, id: {device.DeviceInfo.DeviceID}");
					AppendBr(sb);
				}

				// Walks the device manager and its sub-managers after the per-device lines.
				DeviceManagerInfo(deviceManager, sb);
			}
			catch (Exception e)
			{
				// Any exception, including one from the device loop, ends the user section with a
				// single error line; lines already appended stay in the report.
				AppendException(sb, nameof(UserInfo), e);
			}
		}

		/// <summary>
		/// Depth-first walk: each manager's own GetSystemInfo text comes before that of its
		/// sub-managers. Null text and null SubManagers are skipped.
		/// </summary>
		private void DeviceManagerInfo(dravivioDeviceManager manager, StringBuilder sb)
		{
			string info = manager.GetSystemInfo();
			if (info != null)
			{
				sb.Append(info);
				AppendBr(sb);
			}

			var subManagers = manager.SubManagers;
			if (subManagers == null) return;

			foreach (var subManager in subManagers)
			{
				DeviceManagerInfo(subManager, sb);
			}
		}

		private void OsInfo(StringBuilder sb)
		{
			const string wmiClassAll = "Win32_OperatingSystem";
			try
			{
				ManagementBaseObject os;
				using (var disposer = new ManagementObjectDisposer())
				{
					// Only the first result is used. If there is none, the method returns and
					// writes no OS, locale or memory lines.
					os = disposer.Search($"SELECT * FROM {wmiClassAll}").FirstOrDefault();
				}

				if (os == null)
					return;

				sb.Append($"OS: {GetManagementProperty(os, "Caption")} {GetManagementProperty(os, "Version")}, arch: {GetManagementProperty(os, "OSArchitecture")}");
				AppendBr(sb);

				var sysLocaleName = $"{GetManagementProperty(os, "Locale")}";
				string sysLocale = "unknown";
				try
				{
					// Locale is parsed as hexadecimal, for example 0409 becomes 1033, and then
					// turned into a culture name. A parse or culture failure is logged and leaves
					// "unknown".
					sysLocale = new CultureInfo(int.Parse(sysLocaleName, NumberStyles.HexNumber)).Name;
				}
				catch (Exception e)
				{
					log.Error("System locale name", e);
				}

				sb.Append($"Locale: system: {GetManagementProperty(os, "Locale")} - {sysLocale}, user: {CultureInfo.CurrentCulture.Name}");
				AppendBr(sb);

				var process = Process.GetCurrentProcess();
				// The process name is used as the counter instance. A null result from either
				// catch in GetPerformanceCounterValue prints "no access".
				var heapUsed = GetPerformanceCounterValue(".NET CLR Memory", "# Bytes in all Heaps", process.ProcessName);
				var lohUsed = GetPerformanceCounterValue(".NET CLR Memory", "Large Object Heap size", process.ProcessName);
				// The two OS memory sizes are multiplied by 1024 before formatting, so 8,000,000
				// becomes 8,192,000,000 bytes. PrivateMemorySize64 is already in bytes and gets no
				// multiplier.
				sb.Append($"Memory physical: {BytesToHuman(GetManagementProperty(os, "TotalVisibleMemorySize"), 1024)} " +
				                $"virtual: {BytesToHuman(GetManagementProperty(os, "TotalVirtualMemorySize"), 1024)}, " +
				                $"used: {BytesToHuman(process.PrivateMemorySize64)}, " +
				                $"used by heap: {(heapUsed == null ? "no access" : BytesToHuman(heapUsed.Value))} (LOH {(lohUsed == null ? "no access" : BytesToHuman(lohUsed.Value))})");
				AppendBr(sb);
			}
			catch (Exception e)
			{
				AppendException(sb, nameof(OsInfo), e);
			}
		}

		private void CpuInfo(StringBuilder sb)
		{
			const string wmiClassAll = "Win32_Processor";
			try
			{
				using (var disposer = new ManagementObjectDisposer())
				{
					// Writes one line per processor object returned by the query.
					foreach (var mo in disposer.Search($"SELECT * FROM {wmiClassAll}"))
					{
						sb.Append($"CPU {GetManagementProperty(mo, "DeviceID")}: {GetManagementProperty(mo, "Caption")}, {GetManagementProperty(mo, "Name")}, arch: {GetManagementProperty(mo, "DataWidth")}");
						AppendBr(sb);
					}
				}
			}
			catch (Exception e)
			{
				AppendException(sb, wmiClassAll, e);
			}
		}

		private void VgaInfo(StringBuilder sb)
		{
			const string wmiClassAll = "Win32_VideoController";
			try
			{
				using (var disposer = new ManagementObjectDisposer())
				{
					foreach (var mo in disposer.Search($"SELECT * FROM {wmiClassAll}"))
					{
						// The first controller with a null CurrentBitsPerPixel ends the whole
						// method, so no controllers after it are listed.
						if (GetManagementProperty(mo, "CurrentBitsPerPixel") == null)
							return; // No adapter
						sb.Append($"VGA {GetManagementProperty(mo, "DeviceID")}: {GetManagementProperty(mo, "Description")}, " +
						                $"memory: {BytesToHuman(GetManagementProperty(mo, "AdapterRAM"))}, " +
						                $"video mode: {GetManagementProperty(mo, "VideoModeDescription")}");
						AppendBr(sb);
					}
				}
			}
			catch (Exception e)
			{
				AppendException(sb, wmiClassAll, e);
			}
		}

		private void DotNetInfo(StringBuilder sb)
		{
			try
			{
				// Environment.Version gives the running CLR version, while the NDP v4 Full
				// registry key supplies the installed framework Version and Release values, with
				// null passed as their default.
				var fwVer = Environment.Version.ToString();
				var keyName = "SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full\\";
				var fwVerInNativeFormat = RegistryHelper.HKLM_GetString(keyName, "Version", null);
				var fwRelease = RegistryHelper.HKLM_GetString(keyName, "Release", null);
				sb.Append($".NET CLR: {fwVer}, version: {fwVerInNativeFormat} ({fwRelease})");
				AppendBr(sb);

				// The rendering tier is held in the high word of RenderCapability.Tier, so
				// shifting by 16 turns 0x00020000 into 2.
				sb.Append($"WPF Tier: {RenderCapability.Tier >> 16}");
				AppendBr(sb);
			}
			catch (Exception e)
			{
				AppendException(sb, nameof(DotNetInfo), e);
			}
		}

		private void NetworkInfo(StringBuilder sb)
		{
			try
			{
				var webProxy = WebRequest.DefaultWebProxy;
				var uri = dravivioApplicationBackendConfig.ApiUrl;
				// GetProxy returns the destination URI itself when no proxy applies, and the
				// equality test below prints that case as "none".
				var proxyUri = webProxy.GetProxy(uri);

				sb.Append($"Proxy to API: {(proxyUri == uri ? "none" : $"{proxyUri}")}");
				AppendBr(sb);
			}
			catch (Exception e)
			{
				AppendException(sb, nameof(NetworkInfo), e);
			}
		}

		private void VideoCodecs(StringBuilder sb)
		{
			const string wmiClassAll = "Win32_CodecFile";
			try
			{
				using (var disposer = new ManagementObjectDisposer())
				{
					foreach (var mo in disposer.Search($"SELECT * FROM {wmiClassAll}"))
					{
						// Only entries whose Group is exactly the string "Video" are printed; a
						// Group that is not a string also fails the test.
						if (!"Video".Equals(GetManagementProperty(mo, "Group") as string)) continue;
						sb.Append($"{GetManagementProperty(mo, "FileName")}: {GetManagementProperty(mo, "Version")}, " +
						                $"status: {GetManagementProperty(mo, "Status")}");
						AppendBr(sb);
					}
				}
			}
			catch (Exception e)
			{
				AppendException(sb, wmiClassAll, e);
			}
		}

		private void DxFilters(StringBuilder sb)
		{
			try
			{
				// Creates the DirectShow filter mapper COM object used to enumerate registered
				// filters.
				IFilterMapper2 filterMapper2 = new FilterMapper2() as IFilterMapper2;

				// A single major type and subtype pair: video input with the MPEG-2 video subtype.
				Guid[] preferredVideoDecoderMedia = new Guid[] {DirectShowLib.MediaType.Video, DirectShowLib.MediaSubType.Mpeg2Video};
				
				// Sets the minimum merit one step above DoNotUse, so filters registered as
				// DoNotUse are not enumerated.
				Merit strongMerit = Merit.DoNotUse + 1;

				var hr = filterMapper2.EnumMatchingFilters(
					out IEnumMoniker enumMoniker, // Return value
					0, // Reserved
					true, // Exact match
					strongMerit, // Minimum merit
					true, // At least 1 in Input
					1, // Number of major type/subtype pairs
					preferredVideoDecoderMedia, // Major/subtype pairs
					null, // No medium
					null, // Must be...
					false, // No match in output
					true, // Render to an output pin
					0, // Number of major type/subtype pairs
					null, // None
					null, // No medium
					null); // Must be...
				// A failing HRESULT becomes an exception, which the catch below turns into one
				// error line.
				DsError.ThrowExceptionForHR(hr);

				IMoniker[] aMoniker = new IMoniker[1];
				// Fetches one moniker at a time; a return of 0 means one was filled, and any other
				// value ends the loop.
				while (enumMoniker.Next(aMoniker.Length, aMoniker, IntPtr.Zero) == 0)
				{
					var iid = typeof(IPropertyBag).GUID;
					aMoniker[0].BindToStorage(null, null, ref iid, out object iPropBagObj);
					// The moniker is released right after its property bag is bound, before the
					// bag is read.
					Marshal.ReleaseComObject(aMoniker[0]);

					var iPropBag = (IPropertyBag)iPropBagObj;

					iPropBag.Read("FriendlyName", out object name, null);

					iPropBag.Read("FilterData", out object merit, null);
					// Reads the four bytes at index 4 of the FilterData blob as the value printed
					// in hex as merit.
					var uMerit = UIntFromBytes((byte[])merit, 4);

					iPropBag.Read("CLSID", out object clsid, null);
					// The CLSID leads to the registered in-process DLL path; without a path, the
					// file name and version stay "-".
					var pathToDll = GetFileByClsid(clsid as string);
					var fileName = "-";
					var version = "-";
					if (pathToDll != null)
					{
						fileName = Path.GetFileName(pathToDll);
						version = FileVersionInfo.GetVersionInfo(pathToDll).ProductVersion;
					}
					
					sb.Append($"{name}, {fileName}, version: {version}, merit: {uMerit:X}");
					AppendBr(sb);

					Marshal.ReleaseComObject(iPropBag);
				}

				Marshal.ReleaseComObject(enumMoniker);
				Marshal.ReleaseComObject(filterMapper2);
			}
			catch (Exception e)
			{
				AppendException(sb, nameof(DxFilters), e);
			}
		}

		/// <summary>
		/// Little-endian read of four bytes starting at iOffset, so bytes 01 02 03 04 give
		/// 0x04030201. b must hold at least iOffset + 4 bytes, or the indexing throws.
		/// </summary>
		private static uint UIntFromBytes(byte[] b, int iOffset)
		{
			return b[iOffset + 0] +
			       (((uint)b[iOffset + 1]) << (1 * 8)) +
			       (((uint)b[iOffset + 2]) << (2 * 8)) +
			       (((uint)b[iOffset + 3]) << (3 * 8));
		}

		/// <summary>
		/// Returns the raw value of a single sample, not a calculated rate.
		/// InvalidOperationException is logged as a warning and any other failure as an error; both
		/// return null.
		/// </summary>
		private long? GetPerformanceCounterValue(string categoryName, string counterName, string instanceName)
		{
			try
			{
				using (var counter = new PerformanceCounter(categoryName, counterName, instanceName))
				{
					var counterSample = counter.NextSample();
					return counterSample.RawValue;
				}
			}
			catch (InvalidOperationException e)
			{
				log.Warn($"Cannot get PerformanceCounter category {categoryName}: {e}");
				return null;
			}
			catch (Exception e)
			{
				log.Error($"Error getting PerformanceCounter category {categoryName}", e);
				return null;
			}
		}

		/// <summary>
		/// Any indexer failure returns a "?name?" placeholder instead of throwing, so report lines
		/// still print. BytesToHuman cannot convert that placeholder and echoes it back as text.
		/// </summary>
		private object GetManagementProperty(ManagementBaseObject mobject, string propName)
		{
			try
			{
				return mobject[propName];
			}
			catch (Exception)
			{
				return $"?{propName}?";
			}
		}

		/// <summary>
		/// Writes every property of a WMI object as a name: value line.
		/// </summary>
		private void DebugManagementObject(StringBuilder sb, ManagementObject mobject)
		{
			foreach (PropertyData data in mobject.Properties)
			{
				sb.Append($"{data.Name}: {data.Value}");
				AppendBr(sb);
			}
		}

		/// <summary>
		/// Optionally appends str, then a line-break tag followed by a newline.
		/// </summary>
		private static void AppendBr(StringBuilder sb, string str = null)
		{
			if (str != null) sb.Append(str);
			sb.AppendLine("<br>");
		}

		private static void AppendBold(StringBuilder sb, string str)
		{
			sb.Append("<b>").Append(str).Append("</b>");
		}

		private static void AppendAHref(StringBuilder sb, string str)
		{
			sb.Append("<a href=\"").Append(str).Append("\">").Append(str).Append("</a>");
		}

		/// <summary>
		/// Logs the full exception under where, but writes only its message into the report.
		/// </summary>
		private static void AppendException(StringBuilder sb, string where, Exception e)
		{
			log.Error(where, e);
			AppendBr(sb, $"Error {where}: {e.Message}");
		}

		/// <summary>
		/// multiply scales the input before ConvertByteToHuman. A conversion failure, such as a
		/// placeholder string, falls back to the input's own text.
		/// </summary>
		private static string BytesToHuman(object bytes, int multiply = 1)
		{
			try
			{
				double value = Convert.ToDouble(bytes) * multiply;
				return UnitHelper.ConvertByteToHuman(value);
			}
			catch (Exception)
			{
				return $"{bytes}";
			}
		}

		/// <summary>
		/// Reads the default value of HKCR CLSID\{clsid}\InProcServer32. A null or empty clsid, or
		/// a value that is not a string, gives null.
		/// </summary>
		private static string GetFileByClsid(string clsid)
		{
			if (string.IsNullOrEmpty(clsid)) return null;
			var pathKey = $"CLSID\\{clsid}\\InProcServer32";
			return RegistryHelper.GetValueSilently(Registry.ClassesRoot, pathKey, "") as string;
		}
	}
}
