using EvriNia.Controls;
using System.Windows;
using System.Windows.Controls;
using EvriNia.Training.Created;
using alroVel.Training.Member;
using alroVel.Training.Profile;
using EvriNia.User.Langauge;

namespace EvriNia.Routes.Training
{
    /// <summary>
    /// SplitView.xaml 的交互逻辑
    /// </summary>
    public partial class SplitView : UserControl
    {
        public SplitView()
        {
            InitializeComponent();
        }
    }
}
