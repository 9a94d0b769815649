/*
 * Code-behind for the pedal balance view; it only loads the XAML.
 */
using System.Windows.Controls;

namespace EvriNia.Training.PedalData
{
    /// <summary>
    /// Interaktionslogik für PedalBalanceView.xaml
    /// </summary>
    public partial class PedalBalanceView : UserControl
    {
        public PedalBalanceView()
        {
            InitializeComponent();
        }
    }
}
