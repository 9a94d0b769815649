using System.Windows.Controls;

namespace EvriNia.User
{
    /// <summary>
    /// Interaction logic for UserExcludedView.xaml
    /// </summary>
    public partial class UserExcludedView : UserControl
    {

        public UserExcludedView()
        {
            InitializeComponent();
        }

    }
}
