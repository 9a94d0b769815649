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
        private const int Width = 320;
        private const int Height = 180;

        /// <summary>The frame 10 s from the start (the middle of a shorter video).</summary>
        /// <exception cref="TimeoutException">The video did not open in 10 s.</exception>
        public static async Task<ImageSource> GrabScreenWithDefaults(string path)
        {
            TimeSpan position = TimeSpan.FromSeconds(10);
            var player = new MediaPlayer { IsMuted = true, ScrubbingEnabled = true };
            var opened = new TaskCompletionSource<bool>();
            // TrySet is used because the task can be completed only once, whichever event comes
            // first.
            player.MediaOpened += (s, e) => opened.TrySetResult(true);
            player.MediaFailed += (s, e) => opened.TrySetException(e.ErrorException);
            try
            {
                player.Open(new Uri(path));
                // Throws TimeoutException after 10 s. The finally block still closes the player.
                await opened.Task.WaitAsync(TimeSpan.FromSeconds(10));

                player.Pause();
                // For a shorter video, the middle: 6 s gives 3 s. An unknown duration keeps 10 s.
                if (player.NaturalDuration.HasTimeSpan && player.NaturalDuration.TimeSpan < position)
                    position = TimeSpan.FromTicks(player.NaturalDuration.TimeSpan.Ticks / 2);
                player.Position = position;
                // A short wait so the player reaches the new position before the frame is drawn.
                await Task.Delay(500);

                var visual = new DrawingVisual();
                using (DrawingContext context = visual.RenderOpen())
                {
                    context.DrawVideo(player, new Rect(0, 0, Width, Height));
                }
                // At 96 dpi one pixel is one unit, so the bitmap is exactly 320 × 180.
                var bitmap = new RenderTargetBitmap(Width, Height, 96, 96, PixelFormats.Pbgra32);
                bitmap.Render(visual);
                // Freezing makes the bitmap read-only and usable from other threads.
                bitmap.Freeze();
                return bitmap;
            }
            finally
            {
                // Releases the media on success, failure and timeout alike.
                player.Close();
            }
        }
    }
}
