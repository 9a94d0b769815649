/*
 * Code-behind for the FTP test result view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace EvriNia.Activities.Detail
{
    public partial class FtpTestResultView : UserControl
    {
        public FtpTestResultView()
        {
            InitializeComponent();
        }
    }
}
