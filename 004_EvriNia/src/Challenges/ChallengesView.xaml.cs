using System.Windows.Controls;

namespace EvriNia.Challenges
{
    /// <summary>
    /// Interaction logic for ChallengesView.xaml
    /// </summary>
    public partial class ChallengesView : UserControl
    {
        /// <summary>
        /// Host view for the challenge tabs; its layout is in XAML.
        /// </summary>
        public ChallengesView()
        {
            InitializeComponent();
        }
    }
}
