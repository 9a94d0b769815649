/*
 * Shows the results page for one challenge, using a new ResultsViewModel built from it as the
 * DataContext before the XAML is loaded.
 */
using System.Windows;
using System.Windows.Controls;
using alroVel.Challenge;
using EvriNia.Main;

namespace EvriNia.Challenges
{
    /// <summary>
    /// Interaction logic for ResultsView.xaml
    /// </summary>
    public partial class ResultsView : UserControl
    {
        public ResultsView(dravivioChallengeInfo challenge)
        {
            this.DataContext = new ResultsViewModel(challenge);
            InitializeComponent();
        }
    }
}
