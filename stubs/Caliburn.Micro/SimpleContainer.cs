// Stands in for Caliburn.Micro's SimpleContainer: instances, handlers, singletons and per-request types,
// each under its service type and an optional key, built with constructor injection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Caliburn.Micro
{
    public class SimpleContainer
    {
        private sealed class Entry
        {
            public Type Service;
            public string Key;
            public Func<SimpleContainer, object> Factory;
        }

        private readonly List<Entry> _entries = new List<Entry>();

        public void Instance<TService>(TService instance)
        {
            Register(typeof(TService), null, container => instance);
        }

        public void Handler<TService>(Func<SimpleContainer, object> handler)
        {
            Register(typeof(TService), null, handler);
        }

        public void Singleton<TService, TImplementation>() where TImplementation : TService
        {
            RegisterSingleton(typeof(TService), null, typeof(TImplementation));
        }

        public void RegisterSingleton(Type service, string key, Type implementation)
        {
            object singleton = null;
            var gate = new object();
            Register(service, key, container =>
            {
                lock (gate)
                {
                    return singleton ?? (singleton = container.BuildInstance(implementation));
                }
            });
        }

        public void RegisterPerRequest(Type service, string key, Type implementation)
        {
            Register(service, key, container => container.BuildInstance(implementation));
        }

        public T GetInstance<T>()
        {
            return (T)GetInstance(typeof(T), null);
        }

        /// <summary>The instance registered for the service (and key); null when none is.</summary>
        public object GetInstance(Type service, string key)
        {
            Entry entry;
            lock (_entries)
            {
                entry = key == null
                    ? _entries.FirstOrDefault(e => e.Service == service && e.Key == null) ?? _entries.FirstOrDefault(e => e.Service == service)
                    : _entries.FirstOrDefault(e => (service == null || e.Service == service) && e.Key == key);
            }
            // Nothing matching gives null here, unlike Caliburn.Micro, which also resolves an
            // unregistered Func<T> as a factory and IEnumerable<T> as all instances of T;
            // constructor parameters of those types get null or their default value.
            return entry == null ? null : entry.Factory(this);
        }

        public IEnumerable<object> GetAllInstances(Type service)
        {
            Entry[] entries;
            lock (_entries)
            {
                entries = _entries.Where(e => e.Service == service).ToArray();
            }
            return entries.Select(e => e.Factory(this)).ToList();
        }

        /// <summary>Sets each writable interface-typed property of the instance that has a registration.</summary>
        public void BuildUp(object instance)
        {
            foreach (PropertyInfo property in instance.GetType().GetProperties())
            {
                if (!property.CanWrite || !property.PropertyType.IsInterface)
                {
                    continue;
                }
                object value = GetInstance(property.PropertyType, null);
                if (value != null)
                {
                    property.SetValue(instance, value);
                }
            }
        }

        private void Register(Type service, string key, Func<SimpleContainer, object> factory)
        {
            lock (_entries)
            {
                _entries.Add(new Entry { Service = service, Key = key, Factory = factory });
            }
        }

        // The public constructor with the most parameters, each taken from the container
        // (its default value, or null, when the container has none).
        private object BuildInstance(Type type)
        {
            ConstructorInfo constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
            if (constructor == null)
            {
                return Activator.CreateInstance(type, true);
            }
            object[] args = constructor.GetParameters()
                .Select(p => GetInstance(p.ParameterType, null) ?? (p.HasDefaultValue ? p.DefaultValue : null))
                .ToArray();
            try
            {
                return constructor.Invoke(args);
            }
            catch (TargetInvocationException ex)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }
    }
}
