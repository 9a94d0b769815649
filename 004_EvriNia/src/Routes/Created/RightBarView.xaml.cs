/*
 * Code-behind that only loads the markup-defined side bar control.
 */
using System.Windows.Controls;
using EvriNia.Controls;

namespace EvriNia.Routes.Created
{
    /// <summary>
    /// RightBarView.xaml 的交互逻辑
    /// </summary>
    public partial class RightBarView : UserControl
    {
        public RightBarView()
        {
            // Loads the XAML-defined content; it must run before any named element is used.
            InitializeComponent();
        }
    }
}
