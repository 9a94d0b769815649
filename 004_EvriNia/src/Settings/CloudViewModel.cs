/*
 * Points a web control at the logged-in user's cloud settings page. The user is taken from the
 * application backend at construction, and SetWebControl installs the URL builder and then reloads
 * the control.
 */
using System.CodeDom.Compiler;
using System.Reflection;
using Caliburn.Micro;
using alroVel;
using alroVel.User;
using log4net;
using EvriNia.Controls;
using EvriNia.Helper;

namespace EvriNia.Settings
{
    public class CloudViewModel : ViewModelBase
    {
        private static log4net.ILog log = dravivioLogger.GetLogger(MethodInfo.GetCurrentMethod());

        private dravivioUser _user;
        private WebControl _webControl;

        public CloudViewModel()
        {
            _user = IoC.Get<dravivioApplicationBackend>().LoggedUser;
        }

        public void SetWebControl(WebControl webControl)
        {
            _webControl = webControl;
            // The lambda reads _user on each call, so every Reload builds the URL afresh instead
            // of reusing one fixed here.
            _webControl.ReloadFunction = () => OpenUriHelper.GenerateUrlForCloudSettings(_user.UserName);
            _webControl.Reload();
        }
    }
}
