using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace EvriNia.Controls.Video
{
    /// <summary>
    /// A picture of a video file: its frame at a time from its start.
    /// </summary>
    public static class VideoScreenGrabberUtils
    {
        public static readonly TimeSpan DefaultPosition = TimeSpan.FromSeconds(10);
        public static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(10);
        public const int DefaultWidth = 320;
        public const int DefaultHeight = 180;

        public static Task<ImageSource> GrabScreenWithDefaults(string path)
        {
            return GrabScreen(path, DefaultPosition, DefaultWidth, DefaultHeight, DefaultTimeout);
        }

        /// <exception cref="TimeoutException">The video did not open in time.</exception>
        public static async Task<ImageSource> GrabScreen(string path, TimeSpan position, int width, int height, TimeSpan timeout)
        {
            var player = new MediaPlayer { IsMuted = true, ScrubbingEnabled = true };
            var opened = new TaskCompletionSource<bool>();
            player.MediaOpened += (s, e) => opened.TrySetResult(true);
            player.MediaFailed += (s, e) => opened.TrySetException(e.ErrorException);
            try
            {
                player.Open(new Uri(path));
                await opened.Task.WaitAsync(timeout);

                player.Pause();
                if (player.NaturalDuration.HasTimeSpan && player.NaturalDuration.TimeSpan < position)
                    position = TimeSpan.FromTicks(player.NaturalDuration.TimeSpan.Ticks / 2);
                player.Position = position;
                await Task.Delay(500);

                var visual = new DrawingVisual();
                using (DrawingContext context = visual.RenderOpen())
                {
                    context.DrawVideo(player, new Rect(0, 0, width, height));
                }
                var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
                bitmap.Render(visual);
                bitmap.Freeze();
                return bitmap;
            }
            finally
            {
                player.Close();
            }
        }
    }
}
