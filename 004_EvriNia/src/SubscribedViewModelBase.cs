namespace EvriNia
{
    /// <summary>
    /// A view model that receives the event aggregator's messages while its view is loaded.
    /// </summary>
    public abstract class SubscribedViewModelBase : ViewModelBase
    {
        /// <summary>
        /// Messages arrive only after the base load has run.
        /// </summary>
        protected override void DoLoad()
        {
            base.DoLoad();
            DoSubscribe();
        }

        /// <summary>
        /// This is the reverse of DoLoad: unsubscribe first, so no message reaches a half-unloaded
        /// model.
        /// </summary>
        protected override void DoUnload()
        {
            DoUnsubscribe();
            base.DoUnload();
        }

        protected virtual void DoSubscribe()
        {
            _messenger.Subscribe(this);
        }

        protected virtual void DoUnsubscribe()
        {
            _messenger.Unsubscribe(this);
        }
    }
}
