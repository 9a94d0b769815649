// Stands in for WPFLocalizeExtension's ResxLocalizationProvider: a key "Assembly:Dictionary:Key" (the
// assembly defaulting to FallbackAssembly, the dictionary to "Resources") is read through a ResourceManager
// over the assembly's embedded "<...>.Dictionary.resources".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows;

namespace WPFLocalizeExtension.Providers
{
    public abstract class FullyQualifiedResourceKeyBase
    {
    }

    public class FQAssemblyDictionaryKey : FullyQualifiedResourceKeyBase
    {
        public FQAssemblyDictionaryKey(string key, string assembly = null, string dictionary = null)
        {
            Key = key;
            Assembly = assembly;
            Dictionary = dictionary;
        }

        public string Key { get; private set; }

        public string Assembly { get; private set; }

        public string Dictionary { get; private set; }
    }

    public class ResxLocalizationProvider
    {
        private static ResxLocalizationProvider _instance;
        private readonly Dictionary<string, ResourceManager> _resourceManagers = new Dictionary<string, ResourceManager>();

        public static ResxLocalizationProvider Instance
        {
            get { return _instance ?? (_instance = new ResxLocalizationProvider()); }
            set { _instance = value; }
        }

        public string FallbackAssembly { get; set; }

        /// <summary>
        /// The target is ignored here, so missing parts come only from FallbackAssembly and
        /// "Resources", whereas the library also reads the default assembly and dictionary attached
        /// to the target.
        /// </summary>
        public virtual FullyQualifiedResourceKeyBase GetFullyQualifiedResourceKey(string key, DependencyObject target)
        {
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }
            string[] parts = key.Split(':');
            string assembly = parts.Length == 3 ? parts[0] : FallbackAssembly;
            string dictionary = parts.Length >= 2 ? parts[parts.Length - 2] : "Resources";
            return new FQAssemblyDictionaryKey(parts[parts.Length - 1], assembly, dictionary);
        }

        public object GetLocalizedObject(string key, DependencyObject target, CultureInfo culture)
        {
            var fqKey = GetFullyQualifiedResourceKey(key, target) as FQAssemblyDictionaryKey;
            if (fqKey == null)
            {
                return null;
            }
            ResourceManager resourceManager = GetResourceManager(fqKey.Assembly, fqKey.Dictionary);
            return resourceManager == null ? null : resourceManager.GetObject(fqKey.Key, culture);
        }

        private ResourceManager GetResourceManager(string assemblyName, string dictionary)
        {
            string id = assemblyName + ":" + dictionary;
            lock (_resourceManagers)
            {
                ResourceManager resourceManager;
                if (!_resourceManagers.TryGetValue(id, out resourceManager))
                {
                    Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == assemblyName);
                    try
                    {
                        assembly = assembly ?? Assembly.Load(assemblyName);
                    }
                    catch (Exception)
                    {
                        assembly = null;
                    }
                    string resource = assembly?.GetManifestResourceNames()
                        .FirstOrDefault(n => n == dictionary + ".resources" || n.EndsWith("." + dictionary + ".resources"));
                    resourceManager = resource == null ? null : new ResourceManager(resource.Substring(0, resource.Length - ".resources".Length), assembly);
                    _resourceManagers[id] = resourceManager;
                }
                return resourceManager;
            }
        }
    }
}
