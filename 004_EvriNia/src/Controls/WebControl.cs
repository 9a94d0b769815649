using System;
using System.Windows.Controls;
using CefSharp.Wpf;
using EvriNia.Container;

namespace EvriNia.Controls
{
    /// <summary>
    /// A web page in the embedded browser; <see cref="Reload"/> opens the address <see cref="ReloadFunction"/> gives.
    /// </summary>
    public class WebControl : UserControl
    {
        public readonly ChromiumWebBrowser web = new ChromiumWebBrowser { BrowserSettings = CefSharpConfig.CreateBrowserSettings() };

        public WebControl()
        {
            Content = web;
        }

        public Func<string> ReloadFunction { get; set; }

        public void Reload()
        {
            // Without a ReloadFunction the address is set to null. The function runs again on
            // every reload, so it can return a fresh address.
            web.Address = ReloadFunction?.Invoke();
        }
    }
}
