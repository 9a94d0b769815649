// Stands in for Caliburn.Micro's BootstrapperBase: started by the WPF Application, it wires IoC and the
// UI-thread dispatcher, calls Configure, and hands the application's startup, exit and unhandled
// dispatcher exceptions to OnStartup, OnExit and OnUnhandledException.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;

namespace Caliburn.Micro
{
    public abstract class BootstrapperBase
    {
        private readonly bool _useApplication;
        private bool _initialized;

        protected BootstrapperBase(bool useApplication = true)
        {
            _useApplication = useApplication;
        }

        protected Application Application { get; set; }

        public void Initialize()
        {
            if (_initialized)
            {
                return;
            }
            _initialized = true;

            Execute.InitializeWithDispatcher();
            // Only IoC.GetInstance is wired here; Caliburn.Micro also points IoC.GetAllInstances
            // and IoC.BuildUp at GetAllInstances and BuildUp, which this stub never calls.
            IoC.GetInstance = GetInstance;

            if (_useApplication && (Application = Application.Current) != null)
            {
                Application.Startup += OnStartup;
                Application.Exit += OnExit;
                Application.DispatcherUnhandledException += OnUnhandledException;
            }

            Configure();
        }

        protected virtual void Configure()
        {
        }

        protected abstract object GetInstance(Type service, string key);

        protected abstract IEnumerable<object> GetAllInstances(Type service);

        protected abstract void BuildUp(object instance);

        protected virtual void OnStartup(object sender, StartupEventArgs e)
        {
        }

        protected virtual void OnExit(object sender, EventArgs e)
        {
        }

        protected virtual void OnUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
        }
    }
}
