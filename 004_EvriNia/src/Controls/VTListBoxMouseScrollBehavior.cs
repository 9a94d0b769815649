/*
 * Redirects mouse-wheel input for the attached element. The tunnelling PreviewMouseWheel is marked
 * handled, so elements inside it get no MouseWheel. A copy is then raised as MouseWheel on the
 * element itself and bubbles from there to its ancestors.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace EvriNia.Controls
{
    public sealed class VTListBoxMouseScrollBehavior : Behavior<UIElement>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.PreviewMouseWheel += AssociatedObject_PreviewMouseWheel;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.PreviewMouseWheel -= AssociatedObject_PreviewMouseWheel;
            base.OnDetaching();
        }

        void AssociatedObject_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
            var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
            eventArg.RoutedEvent = UIElement.MouseWheelEvent;
            AssociatedObject.RaiseEvent(eventArg);
        } 
    }
}
