/*
 * Base for training view models that adds PrimaryWindow, which is true unless a subclass sets it.
 */
namespace EvriNia.Training
{
    public abstract class TrainingViewModelBase : SubscribedViewModelBase
    {
        public bool PrimaryWindow { get; protected set; } = true;
    }
}
