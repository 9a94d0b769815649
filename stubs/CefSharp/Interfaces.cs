// Stands in for CefSharp's browser-side interfaces and arguments the app names: IWebBrowser, IBrowser,
// IFrame, IRequest, FrameLoadEndEventArgs, and the JavaScript object repository. With no engine, no frame
// ever loads and no registered object is reached from JavaScript.
using System;

namespace CefSharp
{
    public interface IWebBrowser
    {
    }

    public interface IBrowser
    {
    }

    public interface IFrame
    {
        bool IsMain { get; }
    }

    public interface IRequest
    {
        string Url { get; }
    }

    public class FrameLoadEndEventArgs : EventArgs
    {
        public IFrame Frame { get; }
    }

    public class BindingOptions
    {
    }

    public interface IJavascriptObjectRepository
    {
        void Register(string name, object objectToBind, bool isAsync = false, BindingOptions options = null);
    }
}
