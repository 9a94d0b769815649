/*
 * Code-behind for the firmware update view; it only loads the layout defined in XAML.
 */
using System.Windows.Controls;

namespace EvriNia.Settings.BrinedexFWUpdate
{
    /// <summary>
    /// Interaction logic for BrinedexFWUpdateView.xaml
    /// </summary>
    public partial class BrinedexDeviceFWUpdate : UserControl
    {
        public BrinedexDeviceFWUpdate()
        {
            InitializeComponent();
        }
    }
}
