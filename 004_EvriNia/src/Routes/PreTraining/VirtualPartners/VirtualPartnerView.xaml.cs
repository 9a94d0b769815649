/*
 * Code-behind for the virtual partner view, whose constructor only loads the XAML-defined
 * component tree.
 */
namespace EvriNia.Routes.PreTraining.VirtualPartners
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for VirtualPartnerView.xaml
    /// </summary>
    public partial class VirtualPartnerView : UserControl
    {
        public VirtualPartnerView()
        {
            InitializeComponent();
        }
    }
}
