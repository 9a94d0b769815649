/*
 * Turns messages raised by the backend's NewMessage event into UI reactions. Start subscribes, and
 * each message is dispatched by reflection to the private Handle overload that accepts its runtime
 * type; messages with no matching overload are dropped. OAuth failures for the logged-in user log
 * out and show an error notification on the UI thread. The two BLE messages go to BleService.
 * General messages become info, warn or error notifications, or a dialog when fatal.
 */
using System.Reflection;
using System.Windows;
using Caliburn.Micro;
using alroVel;
using alroVel.Api;
using alroVel.Device.BlueGiga;
using alroVel.Device.BLE;
using alroVel.Message;
using alroVel.User;
using log4net;
using EvriNia.Main.BackendErrors;
using EvriNia.Container;
using EvriNia.Controls;
using EvriNia.Helper;
using EvriNia.Main;
using EvriNia.Settings.Bike;

namespace EvriNia
{
    public class BackendMessageConsumerService : StartupTask
    {
        private readonly IEventAggregator _messenger;
        private readonly dravivioApplicationBackend _appBackend;
        private readonly DialogService _dialogService;
        private readonly BleService _bleService;

        private static readonly log4net.ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());

        public BackendMessageConsumerService(IEventAggregator messenger, dravivioApplicationBackend appBackend, DialogService dialogService, BleService bleService)
        {
            this._appBackend = appBackend;
            this._dialogService = dialogService;
            this._messenger = messenger;
            this._bleService = bleService;
        }

        public void Start()
        {
            // Each call adds another subscription, so a second call would handle every message
            // twice.
            this._appBackend.NewMessage += AppBackend_NewMessage;
        }

        private void AppBackend_NewMessage(object message)
        {
            if (message == null)
                return;

            // Looks up a non-public instance overload named Handle whose single parameter accepts
            // the message's runtime type. Adding a new message type needs only a new Handle
            // overload.
            var method = GetType().GetMethod("Handle",
                                             BindingFlags.Instance | BindingFlags.NonPublic,
                                             null,
                                             new[] { message.GetType() },
                                             null);
            if (method == null)
                return;

            // Runs on whatever thread raised NewMessage, which is why the handlers marshal UI work
            // with BeginOnUIThread and PublishOnUIThread.
            method.Invoke(this, new[] { message });
        }

        private void Handle(dravivioApiOAuthFailedMessage m)
        {
            var usersManager = IoC.Get<dravivioUsersManager>();
            // Only a failure for the currently logged-in user triggers logout; failures for other
            // users are ignored.
            if (usersManager.LoggedUser == m.User)
            {
                Execute.BeginOnUIThread(() =>
                    {
                        usersManager.Logout();
                        _messenger.PublishOnUIThread(NotificationMessage.Error(Main.BackendErrors.Resources.OAuthFail, null, true));
                    });
            }
        }

        private void Handle(dravivioDeviceBlueGigaInsertedMessage m)
        {
            _bleService.Handle(m);
        }

        private void Handle(dravivioBlePairingPasskeyRequestMessage m)
        {
            _bleService.Handle(m);
        }

        private void Handle(alroVelMessage m)
        {
            object message;
            // HTML messages are rendered into a text block built from the markup; other messages
            // pass on as plain text.
            if (m.Html)
                message = UIHelper.CreateHtmlTextBlock(m.Message);
            else
                message = m.Message;

            object hostControl = null;
            // Fatal messages go to a dialog, so only the other levels look up the active
            // notification holder.
            if (m.Level != alroVelMessageLevel.Fatal)
                hostControl = NotificationControl.FindActiveNotificationControlHolder();

            switch (m.Level)
            {
                case alroVelMessageLevel.Info:
                    _messenger.PublishOnUIThread(NotificationMessage.Info(message, hostControl));
                    break;
                case alroVelMessageLevel.Warn:
                    _messenger.PublishOnUIThread(NotificationMessage.Warn(message, hostControl));
                    break;
                case alroVelMessageLevel.Error:
                    _messenger.PublishOnUIThread(NotificationMessage.Error(message, hostControl));
                    break;
                case alroVelMessageLevel.Fatal:
                    _dialogService.ShowFatalDialog(message, null);
                    break;
                // Any other level is ignored.
                default:
                    break;
            }

        }
    }
}
