using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace EvriNia.Controls
{
    /// <summary>
    /// A window whose close button can be disabled.
    /// </summary>
    public class VTWindow : Window
    {
        private const uint SC_CLOSE = 0xF060;
        private const uint MF_BYCOMMAND = 0x0;
        private const uint MF_GRAYED = 0x1;

        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll")]
        private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

        private bool _isCloseButtonEnabled = true;

        public VTWindow()
        {
            // The window handle exists only from SourceInitialized on, so a value set before then
            // is applied here.
            SourceInitialized += (s, e) => UpdateCloseButton();
        }

        public bool IsCloseButtonEnabled
        {
            get { return _isCloseButtonEnabled; }
            set
            {
                _isCloseButtonEnabled = value;
                UpdateCloseButton();
            }
        }

        private void UpdateCloseButton()
        {
            IntPtr handle = new WindowInteropHelper(this).Handle;
            // Before the handle exists this does nothing, and the SourceInitialized handler
            // applies the value later.
            if (handle != IntPtr.Zero)
                EnableMenuItem(GetSystemMenu(handle, false), SC_CLOSE, MF_BYCOMMAND | (_isCloseButtonEnabled ? 0 : MF_GRAYED));
        }
    }
}
