using WPFMediaKit.DirectShow.Controls;

namespace EvriNia.Controls.Video
{
    /// <summary>
    /// The video of a workout or free ride, played at its own pace.
    /// </summary>
    public class TrainingSimpleVideoElement : MediaUriElement
    {
    }
}
