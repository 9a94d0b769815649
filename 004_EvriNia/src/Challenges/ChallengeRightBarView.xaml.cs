using System.Windows.Controls;
using alroVel.Challenge;

namespace EvriNia.Challenges
{
    /// <summary>
    /// The right bar of a challenge's detail.
    /// </summary>
    public partial class ChallengeRightBarView : UserControl
    {
        /// <summary>
        /// The model is bound before the XAML is loaded.
        /// </summary>
        public ChallengeRightBarView(dravivioChallengeInfo challenge)
        {
            this.BindModel(new ChallengeRightBarViewModel(challenge));
            InitializeComponent();
        }
    }
}
