// Stands in for WPFLocalizeExtension's LocalizeDictionary: the culture the strings are read in, the provider
// they are read through, and the event raised for a key no resource holds.
using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using WPFLocalizeExtension.Providers;

namespace WPFLocalizeExtension.Engine
{
    public class MissingKeyEventArgs : EventArgs
    {
        public MissingKeyEventArgs(string key)
        {
            Key = key;
        }

        public string Key { get; private set; }
    }

    public class LocalizeDictionary
    {
        private ResxLocalizationProvider _defaultProvider;
        private CultureInfo _culture;

        public static LocalizeDictionary Instance { get; } = new LocalizeDictionary();

        public event EventHandler<MissingKeyEventArgs> MissingKeyEvent;

        /// <summary>Whether setting <see cref="Culture"/> also sets the current thread's cultures.</summary>
        public bool SetCurrentThreadCulture { get; set; } = true;

        public CultureInfo Culture
        {
            get { return _culture ?? Thread.CurrentThread.CurrentUICulture; }
            // No change notification is raised here, unlike the library, which refreshes the bound
            // strings.
            set
            {
                _culture = value;
                if (SetCurrentThreadCulture)
                {
                    Thread.CurrentThread.CurrentCulture = value;
                    Thread.CurrentThread.CurrentUICulture = value;
                }
            }
        }

        public ResxLocalizationProvider DefaultProvider
        {
            get { return _defaultProvider ?? ResxLocalizationProvider.Instance; }
            set { _defaultProvider = value; }
        }

        /// <summary>The string (or object) for the key in the dictionary's culture; null, after MissingKeyEvent, when there is none.</summary>
        public object GetLocalizedObject(string key, DependencyObject target)
        {
            object value = DefaultProvider.GetLocalizedObject(key, target, Culture);
            if (value == null)
            {
                MissingKeyEvent?.Invoke(this, new MissingKeyEventArgs(key));
            }
            return value;
        }
    }
}
