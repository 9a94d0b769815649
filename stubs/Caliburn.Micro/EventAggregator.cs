// Stands in for Caliburn.Micro's event aggregator: IHandle<T>, IEventAggregator, EventAggregator and the
// publishing extensions (on the UI thread, or inline where there is none).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Caliburn.Micro
{
    public interface IHandle
    {
    }

    public interface IHandle<TMessage> : IHandle
    {
        void Handle(TMessage message);
    }

    public interface IEventAggregator
    {
        void Subscribe(object subscriber);

        void Unsubscribe(object subscriber);

        /// <summary>Hands the message to every subscriber that handles its type, through <paramref name="marshal"/>.</summary>
        void Publish(object message, Action<Action> marshal);
    }

    public class EventAggregator : IEventAggregator
    {
        // Subscribers are held weakly: a view model that is gone stops receiving.
        private readonly List<WeakReference> _subscribers = new List<WeakReference>();

        /// <summary>
        /// A null subscriber is not rejected here, unlike Caliburn.Micro, which throws
        /// ArgumentNullException.
        /// </summary>
        public void Subscribe(object subscriber)
        {
            lock (_subscribers)
            {
                if (_subscribers.Any(s => s.Target == subscriber))
                {
                    return;
                }
                _subscribers.Add(new WeakReference(subscriber));
            }
        }

        public void Unsubscribe(object subscriber)
        {
            lock (_subscribers)
            {
                _subscribers.RemoveAll(s => s.Target == subscriber || !s.IsAlive);
            }
        }

        /// <summary>
        /// A null message is not checked before marshalling, unlike Caliburn.Micro, which throws
        /// ArgumentNullException; here it fails with a NullReferenceException inside the marshalled
        /// action.
        /// </summary>
        public void Publish(object message, Action<Action> marshal)
        {
            object[] subscribers;
            lock (_subscribers)
            {
                _subscribers.RemoveAll(s => !s.IsAlive);
                subscribers = _subscribers.Select(s => s.Target).Where(s => s != null).ToArray();
            }
            marshal(() =>
            {
                Type messageType = message.GetType();
                foreach (object subscriber in subscribers)
                {
                    foreach (Type handler in subscriber.GetType().GetInterfaces())
                    {
                        if (!handler.IsGenericType || handler.GetGenericTypeDefinition() != typeof(IHandle<>)
                            || !handler.GetGenericArguments()[0].IsAssignableFrom(messageType))
                        {
                            continue;
                        }
                        try
                        {
                            handler.GetMethod("Handle").Invoke(subscriber, new[] { message });
                        }
                        catch (TargetInvocationException ex)
                        {
                            ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                        }
                    }
                }
            });
        }
    }

    public static class EventAggregatorExtensions
    {
        /// <summary>Publishes on the UI thread and waits for the handlers.</summary>
        public static void PublishOnUIThread(this IEventAggregator eventAggregator, object message)
        {
            eventAggregator.Publish(message, Execute.OnUIThread);
        }

        /// <summary>Queues the publication on the UI thread.</summary>
        public static void BeginPublishOnUIThread(this IEventAggregator eventAggregator, object message)
        {
            eventAggregator.Publish(message, Execute.BeginOnUIThread);
        }

        public static void PublishOnCurrentThread(this IEventAggregator eventAggregator, object message)
        {
            eventAggregator.Publish(message, action => action());
        }
    }
}
