using System.Windows;
using System.Windows.Controls;

namespace EvriNia.Challenges
{
    /// <summary>
    /// Interaction logic for ResultsList.xaml
    /// </summary>
    public partial class ResultsList : UserControl
    {
        public ResultsList()
        {
            InitializeComponent();
        }
    }
}
