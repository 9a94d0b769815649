using System.ComponentModel;
using System.Windows.Controls;
using CefSharp.Wpf;

namespace EvriNia.Login
{
    /// <summary>
    /// The server's sign-in page in the browser; each address the browser goes to is handed to the view model.
    /// </summary>
    public partial class LoginView : UserControl
    {
        private readonly LoginViewModel _model;

        public LoginView()
        {
            InitializeComponent();

            _model = this.GetBindModel<LoginViewModel>();
            webControl.ReloadFunction = () => _model.SignInUrl;
            _model.PropertyChanged += Model_PropertyChanged;
            DependencyPropertyDescriptor.FromProperty(ChromiumWebBrowser.AddressProperty, typeof(ChromiumWebBrowser))
                .AddValueChanged(webControl.web, (s, e) => _model.BrowserAddressChanged(webControl.web.Address));
        }

        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(LoginViewModel.SignInUrl))
                webControl.Reload();
        }
    }
}
