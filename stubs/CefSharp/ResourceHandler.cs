// Stands in for CefSharp's resource handlers: a handler serving a stream, and the default factory that
// keeps the handlers registered per URL.
using System.Collections.Generic;
using System.IO;

namespace CefSharp
{
    public interface IResourceHandler
    {
    }

    public interface IResourceHandlerFactory
    {
        bool HasHandlers { get; }

        IResourceHandler GetResourceHandler(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request);
    }

    public class ResourceHandler : IResourceHandler
    {
        public Stream Stream { get; private set; }

        public string MimeType { get; private set; }

        public static ResourceHandler FromStream(Stream stream, string mimeType)
        {
            return new ResourceHandler { Stream = stream, MimeType = mimeType };
        }
    }

    public class DefaultResourceHandlerFactory : IResourceHandlerFactory
    {
        /// <summary>
        /// Keys compare case-sensitively here, unlike CefSharp's default factory, which ignores
        /// case in URLs.
        /// </summary>
        private readonly Dictionary<string, IResourceHandler> _handlers = new Dictionary<string, IResourceHandler>();

        public bool HasHandlers
        {
            get { return _handlers.Count > 0; }
        }

        public void RegisterHandler(string url, ResourceHandler handler)
        {
            _handlers[url] = handler;
        }

        public void UnregisterHandler(string url)
        {
            _handlers.Remove(url);
        }

        public IResourceHandler GetResourceHandler(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request)
        {
            IResourceHandler handler;
            return _handlers.TryGetValue(request.Url, out handler) ? handler : null;
        }
    }
}
