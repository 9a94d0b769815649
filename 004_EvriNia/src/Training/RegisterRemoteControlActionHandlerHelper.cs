using System.Windows;
using Caliburn.Micro;
using alroVel.Device;

namespace EvriNia.Training
{
    /// <summary>
    /// Makes a dialog of a ride (the view, or its model, as <see cref="IRemoteControlActionHandler"/>) the receiver
    /// of the remote control's buttons while it is shown.
    /// </summary>
    public class RegisterRemoteControlActionHandlerHelper
    {
        private readonly FrameworkElement _view;

        public RegisterRemoteControlActionHandlerHelper(FrameworkElement view)
        {
            _view = view;
        }

        public void RegisterByIsVisibleChanged()
        {
            // Registers while the view is visible and unregisters when it is hidden.
            _view.IsVisibleChanged += (s, e) => Publish((bool)e.NewValue);
        }

        public void RegisterByLoaded()
        {
            // Loading registers only if the view is visible. Unloading always unregisters.
            _view.Loaded += (s, e) => Publish(_view.IsVisible);
            _view.Unloaded += (s, e) => Publish(false);
        }

        private void Publish(bool register)
        {
            // The view itself is tried first, then its DataContext. When neither is a handler,
            // nothing is published.
            var handler = _view as IRemoteControlActionHandler ?? _view.DataContext as IRemoteControlActionHandler;
            if (handler != null)
                IoC.Get<IEventAggregator>().PublishOnUIThread(new RegisterRemoteControlActionHandlerMessage(handler, register));
        }
    }

    /// <summary>
    /// Register false removes the handler only if it is still the current one.
    /// </summary>
    public class RegisterRemoteControlActionHandlerMessage
    {
        public RegisterRemoteControlActionHandlerMessage(IRemoteControlActionHandler handler, bool register)
        {
            Handler = handler;
            Register = register;
        }

        public IRemoteControlActionHandler Handler { get; private set; }

        public bool Register { get; private set; }
    }

    /// <summary>
    /// The remote control's buttons on a dialog: left and right choose the left and right button, the middle one the default.
    /// </summary>
    public static class RemoteControlActionDialogExtensions
    {
        /// <summary>
        /// Left and right pick the dialog's left and right button; Middle is the default.
        /// </summary>
        public static bool IsDialogLeft(this RemoteControlActionType action)
        {
            return action == RemoteControlActionType.Left;
        }

        public static bool IsDialogRight(this RemoteControlActionType action)
        {
            return action == RemoteControlActionType.Right;
        }

        public static bool IsDialogDefault(this RemoteControlActionType action)
        {
            return action == RemoteControlActionType.Middle;
        }
    }
}
