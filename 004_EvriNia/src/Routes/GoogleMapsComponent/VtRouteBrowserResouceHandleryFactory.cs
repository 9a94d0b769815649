/*
 * Decides how the embedded browser loads each request. URLs that contain a fixed local prefix are
 * answered from the application's own packaged resources, with a content type guessed from the
 * file extension. All other URLs, and all handler registration, go to a wrapped default factory.
 */
using System;
using CefSharp;
using System.Windows;
using System.Windows.Resources;
using EvriNia.Helper;

namespace EvriNia.Routes.GoogleMapsComponent
{
    public class VtRouteBrowserResouceHandlerFactory : IResourceHandlerFactory
    {
        /// <summary>
        /// Matched against the lowercased request URL, so it must itself stay lowercase or no
        /// request will match.
        /// </summary>
        private readonly string localDefUrl = "http://local.trainingapp.example/";
        /// <summary>
        /// Receives every request without the local prefix, and every registered handler.
        /// </summary>
        private DefaultResourceHandlerFactory def = new DefaultResourceHandlerFactory();

        public IResourceHandler GetResourceHandler(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request)
        {
            // Lowercasing makes prefix matching case-insensitive, but the extracted resource path
            // passed on below is lowercase as well.
            string url = request.Url.ToLower();
            if (url.Contains(localDefUrl))
            {
                // Takes everything after the first occurrence of the prefix. For example, the
                // prefix followed by images/pin.png yields images/pin.png.
                string res = url.Substring(url.IndexOf(localDefUrl) + localDefUrl.Length);

                StreamResourceInfo img = Application.GetResourceStream(UIImageHelper.GetImageUri(res));
                ResourceHandler handler = null;

                // The extension is found with Contains and tested in the order png, jpg, bmp, so a
                // name holding ".png" anywhere is served as PNG.
                if (res.Contains(".png"))
                {
                    handler = ResourceHandler.FromStream(img.Stream, "image/png");
                }
                else
                {
                    if (res.Contains(".jpg"))
                    {
                        handler = ResourceHandler.FromStream(img.Stream, "image/jpg");
                    }
                    else
                    {
                        if (res.Contains(".bmp"))
                        {
                            handler = ResourceHandler.FromStream(img.Stream, "image/bmp");
                        }
                        else
                        {
                            // Any other local resource, whatever its extension, is served as HTML.
                            handler = ResourceHandler.FromStream(img.Stream, "text/html");
                        }
                    }
                }

                return handler;
            }
            else
            {
                // Handlers added through RegisterHandler are reached only here, so they never
                // serve URLs that contain the local prefix.
                return def.GetResourceHandler(browserControl, browser, frame, request);
            }
        }

        public void RegisterHandler(string url, ResourceHandler handler)
        {
            def.RegisterHandler(url, handler);
        }

        public void UnregisterHandler(string url)
        {
            def.UnregisterHandler(url);
        }

        public bool HasHandlers
        {
            // Always true, so the browser consults GetResourceHandler for every request.
            get { return true; }
        }
    }
}
