/*
 * Keeps three user-scoped settings, each read and written by its key through the base class's
 * indexer and reached through one shared synchronized instance, and adds an extension that saves
 * any such settings, logging a failure instead of throwing it.
 */
using System;
using System.Configuration;
using System.Reflection;
using log4net;

namespace alroVel.Properties
{
	/// <summary>
	/// The backend's user settings (kept in the user's config file).
	/// </summary>
	internal sealed class Settings : ApplicationSettingsBase
	{
		/// <summary>
		/// Synchronized wraps the new instance so that its settings can be used from several
		/// threads, and every caller of Default shares that wrapper.
		/// </summary>
		private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

		public static Settings Default
		{
			get { return defaultInstance; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("")]
		public string VideoSaveDirectory
		{
			get { return (string)this["VideoSaveDirectory"]; }
			set { this["VideoSaveDirectory"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("")]
		public string EditorLoadDirectory
		{
			get { return (string)this["EditorLoadDirectory"]; }
			set { this["EditorLoadDirectory"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("True")]
		public bool UpgradeRequired
		{
			get { return (bool)this["UpgradeRequired"]; }
			set { this["UpgradeRequired"] = value; }
		}
	}
}

namespace alroVel
{
	internal static class SettingsExtension
	{
		private static readonly ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());

		/// <summary>
		/// Saves the settings; a failure is logged, not thrown.
		/// </summary>
		public static void SaveQuietly(this ApplicationSettingsBase settings)
		{
			// The exception is caught here, so a caller goes on with its unsaved settings and the
			// failure shows only in the log.
			try
			{
				settings.Save();
			}
			catch (Exception e)
			{
				log.Error("Cannot save settings.", e);
			}
		}
	}
}
