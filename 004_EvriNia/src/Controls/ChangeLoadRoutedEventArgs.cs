using System.Windows;

namespace EvriNia.Controls
{
    /// <summary>
    /// The rider asks for more (positive offset) or less load.
    /// </summary>
    public class ChangeLoadRoutedEventArgs : RoutedEventArgs
    {
        public ChangeLoadRoutedEventArgs(RoutedEvent routedEvent, float loadOffset)
            : base(routedEvent)
        {
            LoadOffset = loadOffset;
        }

        public float LoadOffset { get; private set; }
    }
}
