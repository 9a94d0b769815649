/*
 * Installs a custom resx provider for WPFLocalizeExtension and logs missing translation keys.
 * Configure creates the provider, which also becomes the library's shared ResxLocalizationProvider
 * instance, sets its fallback assembly to this assembly and makes it the dictionary's default. The
 * provider rewrites resolved keys: the assembly alias "RT" maps to SYDENOR_TRANSLATIONS, and
 * within that assembly, dictionaries with certain dotted prefixes collapse into one dictionary.
 */
using System;
using System.Reflection;
using alroVel;
using WPFLocalizeExtension.Providers;
using EvriNia.Properties;
using WPFLocalizeExtension.Engine;
using System.Windows;

namespace EvriNia.Container
{
    class WPFLocalizeExtensionConfig
    {
        private static readonly log4net.ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());

        internal static void Configure()
        {
            var p = VTResxLocalizationProvider.CreateInstance();
            // Keys that name no assembly resolve against the assembly that contains this method.
            p.FallbackAssembly = AssemblyInfoHelper.GetAssemblyName(MethodBase.GetCurrentMethod());
            var d = LocalizeDictionary.Instance;
            d.DefaultProvider = p;
            d.MissingKeyEvent += LocalizeDictionary_MissingKeyEvent;
        }

        private static void LocalizeDictionary_MissingKeyEvent(object sender, MissingKeyEventArgs e)
        {
            log.Error("WPFLocalizeExtension missing key: " + e.Key);
        }
    }

    internal class VTResxLocalizationProvider : ResxLocalizationProvider
    {
        public static VTResxLocalizationProvider CreateInstance()
        {
            var p = new VTResxLocalizationProvider();
            // Registers the subclass as the library-wide instance, so lookups through the static
            // Instance use this override too.
            ResxLocalizationProvider.Instance = p;
            return p;
        }

        private const string SYDENOR_TRANSLATIONS = "Sydenor.Translations";

        public override FullyQualifiedResourceKeyBase GetFullyQualifiedResourceKey(string key, DependencyObject target)
        {
            // The cast assumes the base returns an FQAssemblyDictionaryKey; a non-null key of
            // another type throws InvalidCastException.
            var fqKey = (FQAssemblyDictionaryKey)base.GetFullyQualifiedResourceKey(key, target);

            if (fqKey == null)
            {
                return null;
            }
            var assembly = fqKey.Assembly;
            var dict = fqKey.Dictionary;

            if (assembly == "RT")
            {
                assembly = SYDENOR_TRANSLATIONS;
            }
            if (assembly == SYDENOR_TRANSLATIONS)
            {
                dict = ReplaceDictionary(dict);
            }
            // When neither part changed, the original key object is returned and no new key is
            // created.
            if (assembly == fqKey.Assembly && dict == fqKey.Dictionary)
            {
                return fqKey;
            }
            return new FQAssemblyDictionaryKey(fqKey.Key, assembly, dict);
        }

        private const string SYDENOR_TRANSLATIONS_PART = SYDENOR_TRANSLATIONS + ":";

        /// <summary>
        /// For example, "Workouts.Detail" becomes "Workouts", while "Workouts" alone has no dot and
        /// is kept. Only the four listed prefixes are collapsed.
        /// </summary>
        private string ReplaceDictionary(string dict)
        {
            if (dict.StartsWith("Workouts."))
            {
                return "Workouts";
            }
            if (dict.StartsWith("Routes."))
            {
                return "Routes";
            }
            if (dict.StartsWith("OnlineRaces."))
            {
                return "OnlineRaces";
            }
            if (dict.StartsWith("Activities."))
            {
                return "Activities";
            }
            return dict;
        }
    }
}
