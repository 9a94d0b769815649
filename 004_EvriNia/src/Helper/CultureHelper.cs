using alroVel;
using log4net;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Windows.Markup;
using EvriNia.Properties;
using WPFLocalizeExtension.Engine;

namespace EvriNia.Helper
{
	/// <summary>
	/// Helper for Current Culture support
	/// </summary>
	public sealed class CultureHelper
	{
		static private log4net.ILog log = alroVel.dravivioLogger.GetLogger(MethodInfo.GetCurrentMethod());

		/// <summary>
		/// The first entry is the default language. Entries are compared as exact two-letter codes.
		/// </summary>
		private static readonly IList<string> _supportedLangs = new List<string>{"en", "de", "cs"}.AsReadOnly();

		#region Current

		/// <summary>
		/// Returns Current culture
		/// </summary>
		public static CultureInfo Current
		{
			get
			{
				return Thread.CurrentThread.CurrentUICulture;
			}
			private set
			{
				var le = LocalizeDictionary.Instance;

				// Off, so assigning Culture leaves the thread cultures alone. Only the UI culture
				// is set below, and the formatting culture is kept.
				le.SetCurrentThreadCulture = false;
				le.Culture = value;

				Thread.CurrentThread.CurrentUICulture = value;
				// Threads started later also get this UI culture.
				CultureInfo.DefaultThreadCurrentUICulture = value;
			}
		}

		/// <summary>
		/// Current culture as XmlLanguage
		/// </summary>
		public static XmlLanguage CurrentXmlLanguage
		{
			get
			{
				return XmlLanguage.GetLanguage(Current.IetfLanguageTag);
			}
		}

		/// <summary>
		/// Currently set culture's lang, according to SupportedLang
		/// </summary>
		public static string CurrentSupportedLang
		{
			get
			{
				return GetSupportedLang(GetCultureLang(Current));
			}
		}

		#endregion

		#region SupportedLangs

		public static IList<string> SupportedLangs { get { return _supportedLangs; } }
		public static string DefaultLanguage { get { return _supportedLangs[0]; } }

		#endregion

		#region Cultures implementačně stuff

		/// <summary>
		/// Called by App startup so culture is set for the whole app
		/// </summary>
		public static void InitializeCultures()
		{
			Current = GetSavedCulture();
		}

		/// <summary>
		/// Gets culture that was saved to settings, or system's culture
		/// </summary>
		public static CultureInfo GetSavedCulture()
		{
			string cultureName = Properties.Settings.Default.Culture;
			CultureInfo culture = null;

			if (!string.IsNullOrEmpty(cultureName))
			{
				try
				{
					culture = new CultureInfo(cultureName);
				}
				catch (Exception e)
				{
					log.Error("Parsing culture setting.", e);
				}
			}

			// An empty or unparsable setting falls back to the thread's formatting culture, not
			// its UI culture. A parse failure is only logged.
			if (culture == null)
				culture = Thread.CurrentThread.CurrentCulture;

			return culture;
		}

		/// <summary>
		/// Gets saved culture's lang
		/// </summary>
		public static string GetSavedSupportedLang()
		{
			return GetSupportedLang(GetCultureLang(GetSavedCulture()));
		}

		/// <summary>
		/// Saves culture to settings (null = default)
		/// </summary>
		public static void SaveCulture(string lang)
		{
			CultureInfo culture = null;

			if (lang != null)
			{
				if (_supportedLangs.Contains(lang))
					culture = new CultureInfo(lang);
				else
					log.Error("Unsupported language=" + lang);
			}

			// A null or unsupported lang stores null, so the next start uses the system culture.
			Properties.Settings.Default.Culture = culture == null ? null : culture.Name;
			// The running culture is not changed here; the saved one applies at the next
			// InitializeCultures.
			Properties.Settings.Default.SaveQuietly();
		}

		/// <summary>
		/// returns lang (=two letter name) for CultureInfo; or default one
		/// </summary>
		public static string GetSupportedLang(string lang)
		{
			// Example: "fr" gives "en".
			if (_supportedLangs.Contains(lang))
				return lang;

			return DefaultLanguage;
		}

		/// <summary>
		/// Returns lang (=two letter name) for CultureInfo
		/// </summary>
		private static string GetCultureLang(CultureInfo culture)
		{
			// Example: "de-AT" gives "de".
			return culture.TwoLetterISOLanguageName;
		}

		#endregion
	}
}
