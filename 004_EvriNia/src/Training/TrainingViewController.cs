/*
 * Message types describing the training view. ViewMessageBase carries the view mode and whether
 * the statistics detail is shown, both fixed at construction. ViewChangedMessage adds whether a
 * video is present, and SetViewMessage adds nothing. GetViewMessage and PauseTrainingMessage carry
 * no data, so their type alone is the content.
 */
namespace EvriNia.Training
{
    public class GetViewMessage
    {
    }

    public abstract class ViewMessageBase
    {
        public ViewMessageBase(TrainingViewMode mode, bool showStatisticsDetail)
        {
            Mode = mode;
            ShowStatisticsDetail = showStatisticsDetail;
        }

        public TrainingViewMode Mode { get; private set; }

        public bool ShowStatisticsDetail { get; private set; }
    }

    public class ViewChangedMessage : ViewMessageBase
    {
        public bool HasVideo { get; private set; }

        public ViewChangedMessage(TrainingViewMode mode, bool showStatisticsDetail, bool hasVideo) : base(mode, showStatisticsDetail)
        {
            this.HasVideo = hasVideo;
        }
    }

    public class SetViewMessage : ViewMessageBase
    {
        public SetViewMessage(TrainingViewMode mode, bool showStatisticsDetail) : base(mode, showStatisticsDetail)
        {
        }
    }

    public class PauseTrainingMessage
    {
    }
}
