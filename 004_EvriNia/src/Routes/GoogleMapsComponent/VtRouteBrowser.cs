/*
 * Hosts a web browser control that installs the route-specific resource handler factory once, at
 * construction.
 */
using System.Windows;

using EvriNia.Controls;
using EvriNia.Helper;

namespace EvriNia.Routes.GoogleMapsComponent
{

    public class VtRouteBrowser : VtWebBrowser
    {
        public VtRouteBrowser()
            : base()
        {
            ResourceHandlerFactory = new VtRouteBrowserResouceHandlerFactory();
        }
    }
}
