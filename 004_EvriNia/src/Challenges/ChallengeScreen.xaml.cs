/*
 * A control for one challenge. Releasing the left mouse button over it publishes, on the UI
 * thread, a MainNavigateMessage carrying a new ChallengeDetailView for the challenge in its
 * DataContext. The click is ignored when the DataContext is not a dravivioChallengeInfo.
 */
using System.Windows.Controls;
using System.Windows.Input;

using Caliburn.Micro;

using alroVel.Challenge;
using EvriNia.Main;

namespace EvriNia.Challenges
{
    /// <summary>
    /// Interaction logic for ChallengeScreen.xaml
    /// </summary>
    public partial class ChallengeScreen : UserControl
    {
        IEventAggregator _messenger;
        public ChallengeScreen()
        {
            InitializeComponent();

            _messenger = IoC.Get<IEventAggregator>();
        }

        private void ChallengeScreen_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var challenge = DataContext as dravivioChallengeInfo;
            if (challenge == null)
                return;

            OpenDetail(challenge);
        }

        public void OpenDetail(dravivioChallengeInfo challenge)
        {
            _messenger.PublishOnUIThread(new MainNavigateMessage(new ChallengeDetailView(challenge)));
        }
    }
}
