/*
 * Code-behind for a WPF user control that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace EvriNia.Routes.PreTraining
{
    public partial class PretrainingRightBarView : UserControl
    {
        public PretrainingRightBarView()
        {
            InitializeComponent();
        }
    }
}
