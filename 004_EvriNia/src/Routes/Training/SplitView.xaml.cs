/*
 * Code-behind for the split pop-up view; it only loads the XAML-defined component.
 */
using EvriNia.Controls;
using System.Windows;
using System.Windows.Controls;
using alroVel.Training.Member;
using alroVel.Training.Profile;

namespace EvriNia.Routes.Training
{
    /// <summary>
    /// SplitView.xaml 的交互逻辑
    /// </summary>
    public partial class SplitView : UserControl
    {
        public SplitView()
        {
            // Loads the markup; named elements exist only after this call.
            InitializeComponent();
        }
    }
}
