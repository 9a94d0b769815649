using System.Runtime.InteropServices;

namespace EvriNia.Helper
{
    /// <summary>
    /// Keeps the display on (no screen saver, no sleep) during a ride.
    /// </summary>
    public static class DisplayHelper
    {
        private const uint ES_CONTINUOUS = 0x80000000;
        private const uint ES_SYSTEM_REQUIRED = 0x00000001;
        private const uint ES_DISPLAY_REQUIRED = 0x00000002;

        [DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(uint esFlags);

        public static void ScreenSaverEnable(bool enable)
        {
            // ES_CONTINUOUS alone clears the earlier request. With the other two flags, the system
            // and display stay awake until the next call.
            SetThreadExecutionState(enable ? ES_CONTINUOUS : ES_CONTINUOUS | ES_SYSTEM_REQUIRED | ES_DISPLAY_REQUIRED);
        }
    }
}
