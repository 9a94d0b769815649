using System;
using WPFMediaKit.DirectShow.Controls;

namespace EvriNia.Controls.Video
{
    public static class VideoHelper
    {
        /// <summary>
        /// Null is ignored, and volume is either 0 or full (1).
        /// </summary>
        public static void Mute(MediaUriElement video, bool mute)
        {
            if (video != null)
                video.Volume = mute ? 0 : 1;
        }

        /// <summary>
        /// Moves the video to the time in seconds.
        /// </summary>
        public static void SetMediaPosition(MediaUriElement video, double seconds)
        {
            if (video != null)
                video.MediaPosition = (long)(TimeSpan.FromSeconds(seconds).Ticks);
        }
    }
}
