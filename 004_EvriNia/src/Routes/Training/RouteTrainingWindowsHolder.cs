/*
 * Ties a training window holder to the event aggregator. It subscribes when constructed, closes
 * all windows on EndTrainingMessage, publishes CoolDownFinishedMessage when closing, and
 * unsubscribes on Dispose.
 */
using Caliburn.Micro;
using System;
using EvriNia.Routes.Messages;
using EvriNia.Training;

namespace EvriNia.Routes.Training
{
    public class RouteTrainingWindowsHolder : TrainingWindowsHolder, IDisposable , IHandle< EndTrainingMessage>
    {
        private IEventAggregator _messenger;

        public RouteTrainingWindowsHolder()
        {
            // The aggregator is resolved from the IoC container, so one must be registered before
            // construction.
            _messenger = IoC.Get<IEventAggregator>();
            _messenger.Subscribe(this);
        }

        protected override void OnClosing()
        {
            _messenger.PublishOnUIThread(new CoolDownFinishedMessage());
        }

        public void Handle(EndTrainingMessage message)
        {
            CloseAllWindows();
        }

        public void Dispose()
        {
            // After this the instance no longer receives EndTrainingMessage.
            _messenger.Unsubscribe(this);
        }
    }
}
