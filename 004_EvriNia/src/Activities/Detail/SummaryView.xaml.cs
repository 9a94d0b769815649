/*
 * Code-behind of a WPF user control that only loads its XAML markup.
 */
using System.Windows.Controls;

namespace EvriNia.Activities.Detail
{
    public partial class SummaryView : UserControl
    {
        public SummaryView()
        {
            InitializeComponent();
        }
    }
}
