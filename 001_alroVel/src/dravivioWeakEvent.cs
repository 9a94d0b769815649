/*
 * Implements an event that holds each subscriber only through a weak reference, plus the method to
 * call on it, so subscribing does not keep the subscriber alive. A static method is stored with a
 * null target and is called for as long as it stays subscribed. Add and Remove change the handler
 * list under a lock. Call takes a snapshot of the live handlers under that lock and invokes them
 * by reflection outside it. Entries whose targets have been collected are pruned on Remove and on
 * Call.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace alroVel
{
    public interface dravivioIWeakEvent
    {
        void Call(object[] args);
    }

    /// <summary>
    /// Event which holds its handlers' targets by weak references, so a subscription does not keep the subscriber alive.
    /// </summary>
    public class dravivioWeakEvent<T> : dravivioIWeakEvent where T : Delegate
    {
        /// <summary>
        /// A null Target marks a static method; otherwise the instance is reachable only through
        /// the weak reference.
        /// </summary>
        private class Handler
        {
            public WeakReference Target;
            public MethodInfo Method;
        }

        private readonly List<Handler> handlers = new List<Handler>();

        public static dravivioWeakEvent<T> operator +(dravivioWeakEvent<T> ev, T handler)
        {
            // The + operator creates the event on first use, so a null field can be subscribed to
            // with +=.
            if (ev == null)
            {
                ev = new dravivioWeakEvent<T>();
            }
            ev.Add(handler);
            return ev;
        }

        public static dravivioWeakEvent<T> operator -(dravivioWeakEvent<T> ev, T handler)
        {
            ev?.Remove(handler);
            return ev;
        }

        public void Add(T handler)
        {
            if (handler == null)
            {
                return;
            }
            lock (handlers)
            {
                // Each method of a multicast delegate gets its own entry, so adding a delegate
                // that combines two methods adds two entries.
                foreach (Delegate d in handler.GetInvocationList())
                {
                    handlers.Add(new Handler { Target = d.Target == null ? null : new WeakReference(d.Target), Method = d.Method });
                }
            }
        }

        public void Remove(T handler)
        {
            if (handler == null)
            {
                return;
            }
            lock (handlers)
            {
                foreach (Delegate d in handler.GetInvocationList())
                {
                    // Only the first matching entry goes per method, so a handler added twice must
                    // be removed twice to stop both calls.
                    int index = handlers.FindIndex(h => h.Method == d.Method && (h.Target == null ? d.Target == null : ReferenceEquals(h.Target.Target, d.Target)));
                    if (index >= 0)
                    {
                        handlers.RemoveAt(index);
                    }
                }
                handlers.RemoveAll(h => h.Target != null && !h.Target.IsAlive);
            }
        }

        public void Call(params object[] args)
        {
            // Calls are collected under the lock and made after it is released, so a handler may
            // subscribe or unsubscribe during Call without changing the list being walked.
            var calls = new List<KeyValuePair<object, MethodInfo>>();
            lock (handlers)
            {
                handlers.RemoveAll(h => h.Target != null && !h.Target.IsAlive);
                foreach (var h in handlers)
                {
                    // Reading the target once into a local keeps it strongly referenced from the
                    // check until the call.
                    object target = h.Target?.Target;
                    if (h.Target == null || target != null)
                    {
                        calls.Add(new KeyValuePair<object, MethodInfo>(target, h.Method));
                    }
                }
            }

            foreach (var call in calls)
            {
                try
                {
                    call.Value.Invoke(call.Key, args);
                }
                catch (TargetInvocationException ex) when (ex.InnerException != null)
                {
                    // Rethrowing the inner exception keeps the handler's own exception type and
                    // stack trace; handlers after it in the list are then not called.
                    ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                }
            }
        }
    }
}
