using System.Windows;
using System.Windows.Controls;

namespace EvriNia.Controls
{
    /// <summary>
    /// The load of a ride with its buttons: they raise <see cref="ChangeLoadEvent"/> for the ride to handle.
    /// </summary>
    public partial class LoadControlView : UserControl
    {
        /// <summary>
        /// The size of one step. Its unit is that of the current load type.
        /// </summary>
        public const float LOAD_STEP = 5;

        /// <summary>
        /// The event bubbles, so any ancestor of the view can handle it.
        /// </summary>
        public static readonly RoutedEvent ChangeLoadEvent =
            EventManager.RegisterRoutedEvent("ChangeLoad", RoutingStrategy.Bubble, typeof(ChangeLoadRoutedEventHandler), typeof(LoadControlView));

        public event ChangeLoadRoutedEventHandler ChangeLoad
        {
            add { AddHandler(ChangeLoadEvent, value); }
            remove { RemoveHandler(ChangeLoadEvent, value); }
        }

        public LoadControlView()
        {
            InitializeComponent();
        }

        private void Less_Click(object sender, RoutedEventArgs e)
        {
            // The sign tells the handler which way to change the load.
            RaiseEvent(new ChangeLoadRoutedEventArgs(ChangeLoadEvent, -LOAD_STEP));
        }

        private void More_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new ChangeLoadRoutedEventArgs(ChangeLoadEvent, LOAD_STEP));
        }
    }
}
