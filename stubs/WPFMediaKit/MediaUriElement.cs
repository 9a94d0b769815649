// Stands in for WPFMediaKit's MediaUriElement and its player (MediaState, MediaSeekingPlayer): a plain
// element with the player's members the app uses. There is no decoder here: no media opens and nothing
// is drawn; play requests are logged, the position is only what the app sets.
using System;
using System.Windows;

namespace WPFMediaKit.DirectShow.MediaPlayers
{
    public enum MediaState
    {
        Manual,
        Play,
        Stop,
        Close,
        Pause
    }

    public class MediaSeekingPlayer
    {
#pragma warning disable CS0067 // raised while a decoder plays, which there is not here
        public event EventHandler MediaPositionChanged;
#pragma warning restore CS0067

        public long MediaPosition { get; set; }

        /// <summary>
        /// Never set, so 0 here, where the real player reports the opened media's length.
        /// </summary>
        public long Duration { get; }
    }
}

namespace WPFMediaKit.DirectShow.Controls
{
    using WPFMediaKit.DirectShow.MediaPlayers;

    public class MediaUriElement : FrameworkElement
    {
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(Uri), typeof(MediaUriElement));

        public MediaUriElement()
        {
            Loaded += (sender, e) => Apply(LoadedBehavior);
            Unloaded += (sender, e) => Apply(UnloadedBehavior);
        }

        public Uri Source
        {
            get { return (Uri)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        /// <summary>
        /// These are plain properties here, where WPFMediaKit has dependency properties, so a XAML
        /// binding on them fails.
        /// </summary>
        public MediaState LoadedBehavior { get; set; } = MediaState.Play;

        public MediaState UnloadedBehavior { get; set; } = MediaState.Close;

        public double Volume { get; set; } = 1;

        public MediaSeekingPlayer MediaUriPlayer { get; } = new MediaSeekingPlayer();

        public long MediaPosition
        {
            get { return MediaUriPlayer.MediaPosition; }
            set { MediaUriPlayer.MediaPosition = value; }
        }

        public long MediaDuration
        {
            get { return MediaUriPlayer.Duration; }
        }

#pragma warning disable CS0067 // raised when a decoder opens the media, which there is not here
        public event RoutedEventHandler MediaOpened;
#pragma warning restore CS0067

        public void Play()
        {
            if (Source != null)
            {
                LogManager.GetLogger(typeof(MediaUriElement).FullName)?.Warn("No video decoder here: {0} is not played.", Source);
            }
        }

        public void Pause()
        {
        }

        public void Stop()
        {
            MediaPosition = 0;
        }

        public void Close()
        {
            MediaPosition = 0;
        }

        private void Apply(MediaState state)
        {
            switch (state)
            {
                case MediaState.Play:
                    Play();
                    break;
                case MediaState.Pause:
                    Pause();
                    break;
                case MediaState.Stop:
                    Stop();
                    break;
                case MediaState.Close:
                    Close();
                    break;
            }
        }
    }
}
