/*
 * Immutable base for view-change messages. It carries a training view mode, a detail type, and
 * flags for the mini graph and the elevation view, all fixed at construction and exposed
 * read-only.
 */
using EvriNia.Training;

namespace EvriNia.Routes.Training
{
    public abstract class ViewMessageBase
    {
        readonly TrainingViewMode _mode;
        readonly DetailType _detail;
        readonly bool _showMiniGraph;
        readonly bool _showElevation;

        public TrainingViewMode Mode { get { return _mode; } }
        public DetailType Detail { get { return _detail; } }
        public bool ShowMiniGraph { get { return _showMiniGraph; } }
        public bool ShowElevation { get { return _showElevation; } }

        public ViewMessageBase(TrainingViewMode mode, DetailType detail, bool showMiniGraph, bool showElevation)
        {
            _mode = mode;
            _detail = detail;
            _showMiniGraph = showMiniGraph;
            _showElevation = showElevation;
        }
    }
}
