/*
 * Builds the detail screen for one challenge and its side panel. The constructor creates a
 * ChallengeRightBarView and a ChallengeDetailViewModel from the same challenge and passes the
 * model to VTBind.BindModel before loading the XAML; RightBar then returns that panel for
 * Main.IHasRightBar.
 */
using System.Windows;
using System.Windows.Controls;
using alroVel.Challenge;
using EvriNia.Controls;
using MahApps.Metro.Controls;

namespace EvriNia.Challenges
{
    /// <summary>
    /// Interaction logic for ChallengeDetailView.xaml
    /// </summary>
    public partial class ChallengeDetailView : UserControl, Main.IHasRightBar
    {
        private FrameworkElement _rightBar = null;

        public ChallengeDetailView(dravivioChallengeInfo challenge)
        {
            _rightBar = new ChallengeRightBarView(challenge);
            VTBind.BindModel(this, new ChallengeDetailViewModel(challenge));
            InitializeComponent();
        }
        
        public FrameworkElement RightBar
        {
            get { return _rightBar; }
        }
    }
}
