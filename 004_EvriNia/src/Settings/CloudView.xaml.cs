/*
 * Connects the cloud settings view to its bound CloudViewModel by handing it the embedded web
 * control once the XAML is built.
 */
using System.Windows.Controls;
using EvriNia.Controls;

namespace EvriNia.Settings
{
    /// <summary>
    /// Interaction logic for CloudView.xaml
    /// </summary>
    public partial class CloudView : UserControl
    {
        public CloudView()
        {
            InitializeComponent();
            // webControl exists only after InitializeComponent, so this line and the next must
            // follow it.
            webControl.web.CleanupElement = this;            

            CloudViewModel mod = VTBind.GetBindModel<CloudViewModel>(this);
            mod.SetWebControl(webControl);
        }
    }
}
