using WPFMediaKit.DirectShow.Controls;

namespace EvriNia.Controls.Video
{
    /// <summary>
    /// The video of a route ride, moved along as the rider rides (see <see cref="TrainingVideoPlayerController"/>).
    /// </summary>
    public class TrainingVideoElement : MediaUriElement
    {
    }
}
