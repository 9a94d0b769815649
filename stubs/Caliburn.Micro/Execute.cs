// Stands in for Caliburn.Micro's Execute: runs an action on the UI thread, or inline where there is none.
using System;
using System.Windows.Threading;

namespace Caliburn.Micro
{
    public static class Execute
    {
        // Set once the bootstrapper starts with a WPF dispatcher; kept as delegates so that code
        // running without WPF (tests) never touches a WPF type.
        private static Func<bool> _checkAccess;
        private static Action<Action> _invoke;
        private static Action<Action> _beginInvoke;

        internal static void InitializeWithDispatcher()
        {
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            _checkAccess = dispatcher.CheckAccess;
            _invoke = action => dispatcher.Invoke(action);
            _beginInvoke = action => dispatcher.BeginInvoke(action);
        }

        public static void OnUIThread(Action action)
        {
            if (_invoke == null || _checkAccess())
            {
                action();
            }
            else
            {
                _invoke(action);
            }
        }

        public static void BeginOnUIThread(Action action)
        {
            if (_beginInvoke == null)
            {
                action();
            }
            else
            {
                _beginInvoke(action);
            }
        }
    }
}
