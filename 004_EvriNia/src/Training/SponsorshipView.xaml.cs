/*
 * Keeps the sponsor video in step with the control's visibility and offers replay. The video plays
 * while the control is visible and stops when it is hidden. When playback reaches the end, the
 * video is paused and rewound and a play button appears; clicking it hides the button and plays
 * from the start.
 */
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using WPFMediaKit.DirectShow.Controls;

namespace EvriNia.Training
{
    /// <summary>
    /// Interaction logic for SponsorshipView.xaml
    /// </summary>
    public partial class SponsorshipView : UserControl
    {
        public SponsorshipView()
        {
            this.InitializeComponent();
            IsVisibleChanged += this.SponsorshipView_IsVisibleChanged;
            this.Video.MediaUriPlayer.MediaPositionChanged += MediaUriPlayer_MediaPositionChanged;
            BtnPlay.Click += BtnPlay_Click;
        }

        private void SponsorshipView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
            {
                Video.Play();
            }
            else
            {
                Video.Stop();
            }
        }

        private void MediaUriPlayer_MediaPositionChanged(object sender, System.EventArgs e)
        {
            if (Video.MediaUriPlayer.MediaPosition >= Video.MediaUriPlayer.Duration)
            {
                // The end handling changes UI elements, so it is queued onto the control's
                // Dispatcher instead of running inside this position handler.
                this.Dispatcher.BeginInvoke(new System.Action(this.Video_MediaEnded));
            }
        }

        private void Video_MediaEnded()
        {
            Video.Pause();
            Video.MediaPosition = 0;
            BtnPlay.Visibility = Visibility.Visible;
        }

        private void BtnPlay_Click(object sender, RoutedEventArgs e)
        {
            BtnPlay.Visibility = Visibility.Collapsed;
            Video.MediaPosition = 0;
            Video.Play();
        }
    }
}
