using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;

namespace EvriNia.Helper
{
    /// <summary>
    /// A display of this computer.
    /// </summary>
    public class ScreenInfo
    {
        private ScreenInfo(Screen screen, int number)
        {
            Screen = screen;
            UnityNumber = number;
        }

        public Screen Screen { get; private set; }

        /// <summary>
        /// The display's index, as Unity's -adapter argument takes it.
        /// </summary>
        public int UnityNumber { get; private set; }

        public static IEnumerable<ScreenInfo> GetAll()
        {
            return Screen.AllScreens.Select((screen, i) => new ScreenInfo(screen, i));
        }

        /// <summary>
        /// The display of the main window.
        /// </summary>
        public static Screen SelectedScreen
        {
            get
            {
                var mainWindow = System.Windows.Application.Current?.MainWindow;
                Screen screen = mainWindow == null ? Screen.PrimaryScreen : Screen.FromHandle(new WindowInteropHelper(mainWindow).Handle);
                return Screen.AllScreens.FirstOrDefault(s => s.Equals(screen)) ?? Screen.PrimaryScreen;
            }
        }

        public static ScreenInfo Selected
        {
            get
            {
                Screen selected = SelectedScreen;
                return GetAll().FirstOrDefault(s => s.Screen == selected) ?? GetAll().First();
            }
        }

        public override bool Equals(object obj)
        {
            var other = obj as ScreenInfo;
            return other != null && other.Screen.Equals(Screen);
        }

        public override int GetHashCode()
        {
            return Screen.GetHashCode();
        }

        public override string ToString()
        {
            return (UnityNumber + 1).ToString();
        }
    }
}
