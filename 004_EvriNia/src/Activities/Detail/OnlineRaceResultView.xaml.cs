/*
 * Code-behind for a WPF user control; InitializeComponent loads its XAML markup.
 */
using System.Windows.Controls;

namespace EvriNia.Activities.Detail
{
    public partial class OnlineRaceResultView : UserControl
    {
        public OnlineRaceResultView()
        {
            InitializeComponent();
        }
    }
}
