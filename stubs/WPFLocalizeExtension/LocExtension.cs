// Stands in for WPFLocalizeExtension's Loc markup extension ({lex:Loc Key}): the string for the key,
// read through LocalizeDictionary in its culture.
using System;
using System.Windows;
using System.Windows.Markup;
using WPFLocalizeExtension.Engine;

[assembly: XmlnsDefinition("http://wpflocalizeextension.codeplex.com", "WPFLocalizeExtension.Extensions")]

namespace WPFLocalizeExtension.Extensions
{
    public class LocExtension : MarkupExtension
    {
        public LocExtension()
        {
        }

        public LocExtension(string key)
        {
            Key = key;
        }

        public string Key { get; set; }

        /// <summary>
        /// Resolved once here; the library's extension follows later culture changes.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var target = serviceProvider?.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
            return LocalizeDictionary.Instance.GetLocalizedObject(Key, target?.TargetObject as DependencyObject) ?? Key;
        }
    }
}
