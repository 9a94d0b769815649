using System.Windows.Controls;
using alroVel.Challenge;

namespace EvriNia.Challenges
{
    /// <summary>
    /// The results of the user's friends in a challenge.
    /// </summary>
    public partial class FriendsResultsView : UserControl
    {
        /// <summary>
        /// The view model is set as DataContext before the XAML is loaded.
        /// </summary>
        public FriendsResultsView(dravivioChallengeInfo challenge)
        {
            this.DataContext = new FriendsResultsViewModel(challenge);
            InitializeComponent();
        }
    }
}
