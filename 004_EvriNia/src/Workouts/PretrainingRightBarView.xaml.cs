/*
 * Code-behind for the pretraining right bar; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvriNia.Workouts
{
    /// <summary>
    /// Interaction logic for PretrainingRightBarView.xaml
    /// </summary>
    public partial class PretrainingRightBarView : UserControl
    {
        public PretrainingRightBarView()
        {
            InitializeComponent();
        }
    }
}
