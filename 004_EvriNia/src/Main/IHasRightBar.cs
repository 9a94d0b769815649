/*
 * Implemented by screens that supply a right-side bar element.
 */
using System.Windows;

namespace EvriNia.Main
{
    public interface IHasRightBar
    {
        FrameworkElement RightBar { get; }
    }
}
