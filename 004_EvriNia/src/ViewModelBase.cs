/*
 * Base for view models that take the shared IEventAggregator from the IoC container and send
 * notifications and the progress state as messages on the UI thread. Load and Unload look at
 * IsLoaded first. Because of that, DoLoad and DoUnload take turns, and each runs once per change
 * of state however often Load or Unload is called.
 */
using Caliburn.Micro;
using EvriNia.Main;

namespace EvriNia
{
    /// <summary>
    /// A view model bound to its view through <see cref="VTBind"/>: DoLoad and DoUnload follow the view's
    /// Loaded and Unloaded; notifications and the progress go to the view's window.
    /// </summary>
    public abstract class ViewModelBase : ViewAware
    {
        protected readonly IEventAggregator _messenger;

        protected ViewModelBase()
        {
            // The container is read here, in the constructor, so it must be set up before any view
            // model is created.
            _messenger = IoC.Get<IEventAggregator>();
        }

        public bool IsLoaded { get; private set; }

        internal void Load()
        {
            if (IsLoaded)
                return;
            // The flag is set before DoLoad runs, so a Load called again from inside DoLoad
            // returns at once.
            IsLoaded = true;
            DoLoad();
        }

        public void Unload()
        {
            if (!IsLoaded)
                return;
            // Cleared before DoUnload, so an Unload called again from inside it does nothing.
            IsLoaded = false;
            DoUnload();
        }

        protected virtual void DoLoad()
        {
        }

        protected virtual void DoUnload()
        {
        }

        protected void NotificationInfo(object content)
        {
            // The message carries this view model as its sender next to the content.
            _messenger.PublishOnUIThread(NotificationMessage.Info(content, this));
        }

        protected void NotificationWarn(object content)
        {
            _messenger.PublishOnUIThread(NotificationMessage.Warn(content, this));
        }

        protected void NotificationError(object content)
        {
            _messenger.PublishOnUIThread(NotificationMessage.Error(content, this));
        }

        protected void NotificationHide()
        {
            _messenger.PublishOnUIThread(NotificationMessage.Hide(this));
        }

        protected void ProgressVisible(bool visible)
        {
            _messenger.PublishOnUIThread(visible ? MainProgressMessage.Show : MainProgressMessage.Hide);
        }
    }
}
