using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using alroVel;
using alroVel.Tests;
using alroVel.User;
using Caliburn.Micro;
using Xunit;

namespace EvriNia.Tests
{
    /// <summary>
    /// The app's start for one test: the API server replacement, the backend, and the container as the bootstrapper
    /// fills it (one event aggregator, the backend, its users manager, and the managers the test adds).
    /// </summary>
    internal sealed class TestApp : IDisposable
    {
        /// <summary>
        /// Keyed by exact type: a second Add for a type replaces the first.
        /// </summary>
        private readonly Dictionary<Type, object> container = new Dictionary<Type, object>();

        public TestApp()
        {
            Api = new TestApiServer();
            Backend = new dravivioApplicationBackend();
            // The type argument registers it under the interface the screens ask for; Messenger's
            // initializer has already run by now.
            Add<IEventAggregator>(Messenger);
            Add(Backend);
            Add(Backend.Users);
            // The key is ignored; IoC.GetInstance is static, so the latest TestApp's container is
            // the one used.
            IoC.GetInstance = (type, key) => container.TryGetValue(type, out object instance) ? instance : null;
        }

        public TestApiServer Api { get; }

        public dravivioApplicationBackend Backend { get; }

        public EventAggregator Messenger { get; } = new EventAggregator();

        /// <summary>Signs the account in on the backend's users manager; it becomes the logged user.</summary>
        public Task<dravivioUser> SignIn(string account = "anna")
        {
            return Api.SignIn(Backend.Users, account);
        }

        /// <summary>Puts the instance in the container under the type the screens ask for.</summary>
        public T Add<T>(T instance)
        {
            // Stored under T as written at the call, not under the instance's runtime type.
            container[typeof(T)] = instance;
            return instance;
        }

        public void Dispose()
        {
            Backend.Dispose();
            Api.Dispose();
        }

        public static void WaitFor(Func<bool> done)
        {
            // Checks every 50 ms and fails the test after 30 s.
            for (DateTime end = DateTime.Now.AddSeconds(30); !done(); Thread.Sleep(50))
                Assert.True(DateTime.Now < end, "timed out");
        }

        /// <summary>Waits until <paramref name="done"/> holds, checked now and after each change of the model's property.</summary>
        public static Task Changed(INotifyPropertyChanged model, string property, Func<bool> done)
        {
            var changed = new TaskCompletionSource<bool>();
            model.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == property && done())
                    changed.TrySetResult(true);
            };
            // Checked after subscribing, so a state reached before any change, or between the two
            // steps, is not missed.
            if (done())
                changed.TrySetResult(true);
            // Faults with a TimeoutException after 30 s.
            return changed.Task.WaitAsync(TimeSpan.FromSeconds(30));
        }
    }

    /// <summary>The first message of its type that the event aggregator publishes to it.</summary>
    internal sealed class Received<T> : IHandle<T>
    {
        public readonly TaskCompletionSource<T> Message = new TaskCompletionSource<T>();

        public void Handle(T message)
        {
            // TrySetResult keeps the first message; later ones are ignored.
            Message.TrySetResult(message);
        }
    }
}
