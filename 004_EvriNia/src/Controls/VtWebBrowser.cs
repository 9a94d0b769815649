using System.Threading.Tasks;
using CefSharp;
using CefSharp.Wpf;
using EvriNia.Container;

namespace EvriNia.Controls
{
    /// <summary>
    /// The embedded browser with the app's browser settings; calls the page's JavaScript functions by name.
    /// </summary>
    public class VtWebBrowser : ChromiumWebBrowser
    {
        public VtWebBrowser()
        {
            // Set in the constructor, before the underlying browser is created.
            BrowserSettings = CefSharpConfig.CreateBrowserSettings();
        }

        /// <summary>
        /// The value the page's function returns, or null when it could not be run.
        /// </summary>
        public async Task<JavascriptResponse> VtEvaluateScriptMethodAsync(string methodName)
        {
            // The function is called with no arguments. A failed run gives null, so callers check
            // for null instead of Success.
            JavascriptResponse response = await this.EvaluateScriptAsync(methodName + "()");
            return response.Success ? response : null;
        }

        public void VtExecuteJSMethodAsync(string methodName, params object[] args)
        {
            // A null argument array is passed as an empty one.
            this.ExecuteScriptAsync(methodName, args ?? new object[0]);
        }
    }

    /// <summary>
    /// Binds the objects registered in the browser's JavaScript object repository to each page the browser loads.
    /// </summary>
    public class VtWebBrowserObjectBinder
    {
        private readonly VtWebBrowser _browser;
        private readonly string[] _objectNames;

        public VtWebBrowserObjectBinder(VtWebBrowser browser, string[] objectNames)
        {
            _browser = browser;
            _objectNames = objectNames;
            _browser.FrameLoadEnd += Browser_FrameLoadEnd;
        }

        private void Browser_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            // Only the main frame binds, so frames inside a page do not bind the objects again.
            if (e.Frame.IsMain)
                _browser.ExecuteScriptAsync("CefSharp.BindObjectAsync", _objectNames);
        }
    }
}
