/*
 * Maps keys to actions for one window by listening to its PreviewKeyDown. Register fills the map
 * unless hotkeys are disabled, and Dispose detaches the handler and empties the map.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using EvriNia.Properties;

namespace EvriNia.Training
{
    /// <summary>
    /// Keyboard shortcuts of a window (off when the ini's HotKeysDisabled is true).
    /// </summary>
    public class WindowHotkeys : IDisposable
    {
        private readonly Window _window;
        private readonly Dictionary<Keys, Action> _actions = new Dictionary<Keys, Action>();

        public WindowHotkeys(Window window)
        {
            _window = window;
            _window.PreviewKeyDown += Window_PreviewKeyDown;
        }

        public void Register(Keys key, Action action)
        {
            // When hotkeys are disabled nothing is stored, so the key does nothing; registering a
            // key twice keeps the last action.
            if (!SydenorIni.HotKeysDisabled)
                _actions[key] = action;
        }

        public void Dispose()
        {
            _window.PreviewKeyDown -= Window_PreviewKeyDown;
            _actions.Clear();
        }

        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // With Alt held, WPF reports Key.System and puts the real key in SystemKey.
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            Action action;
            // Events already handled and keys typed into a TextBox are left alone; the WPF key is
            // converted to a virtual-key code to match the Forms Keys in the map.
            if (e.Handled || e.OriginalSource is System.Windows.Controls.TextBox
                || !_actions.TryGetValue((Keys)KeyInterop.VirtualKeyFromKey(key), out action))
                return;
            e.Handled = true;
            action();
        }
    }
}
