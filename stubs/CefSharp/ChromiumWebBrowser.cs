// Stands in for CefSharp.Wpf's ChromiumWebBrowser: a plain WPF control with the browser's members the app
// uses. No page is ever shown or loaded, and scripts are not run: there is no browser engine here.
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace CefSharp
{
    public class JavascriptResponse
    {
        public bool Success { get; set; }

        public string Message { get; set; }

        public object Result { get; set; }
    }

    public static class WebBrowserExtensions
    {
        public static Task<JavascriptResponse> EvaluateScriptAsync(this IWebBrowser browser, string script)
        {
            return Task.FromResult(new JavascriptResponse { Success = false, Message = "No browser engine: script not run." });
        }

        public static void ExecuteScriptAsync(this IWebBrowser browser, string methodName, params object[] args)
        {
        }
    }
}

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : Control, IWebBrowser, IDisposable
    {
        private sealed class ObjectRepository : IJavascriptObjectRepository
        {
            /// <summary>
            /// Every argument is ignored here, unlike CefSharp, which throws when the name is
            /// already registered.
            /// </summary>
            public void Register(string name, object objectToBind, bool isAsync = false, BindingOptions options = null)
            {
            }
        }

        public static readonly DependencyProperty AddressProperty =
            DependencyProperty.Register("Address", typeof(string), typeof(ChromiumWebBrowser));

        public string Address
        {
            get { return (string)GetValue(AddressProperty); }
            set { SetValue(AddressProperty, value); }
        }

        public BrowserSettings BrowserSettings { get; set; }

        /// <summary>The browser is disposed when this element unloads.</summary>
        public FrameworkElement CleanupElement
        {
            get { return _cleanupElement; }
            set
            {
                if (_cleanupElement != null)
                    _cleanupElement.Unloaded -= CleanupElement_Unloaded;
                _cleanupElement = value;
                if (_cleanupElement != null)
                    _cleanupElement.Unloaded += CleanupElement_Unloaded;
            }
        }

        private FrameworkElement _cleanupElement;

        private void CleanupElement_Unloaded(object sender, RoutedEventArgs e)
        {
            Dispose();
        }

        public IResourceHandlerFactory ResourceHandlerFactory { get; set; }

        public IJavascriptObjectRepository JavascriptObjectRepository { get; } = new ObjectRepository();

#pragma warning disable CS0067 // raised by a browser engine, which is not here
        public event DependencyPropertyChangedEventHandler IsBrowserInitializedChanged;

        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;
#pragma warning restore CS0067

        public void Dispose()
        {
        }
    }
}
