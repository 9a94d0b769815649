using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using EvriNia.Helper;

namespace EvriNia.Controls
{
    /// <summary>
    /// A detail popup laid over a list: placed at the point of the clicked item, with its pointer
    /// under that point; closed by <see cref="Close"/> or a <see cref="CloseDetailMessage"/>.
    /// </summary>
    public class DetailViewBase : UserControl, IHandle<CloseDetailMessage>
    {
        public DetailViewBase()
        {
            Loaded += (s, e) => IoC.Get<IEventAggregator>().Subscribe(this);
            Unloaded += (s, e) => IoC.Get<IEventAggregator>().Unsubscribe(this);
        }

        public void Close()
        {
            UIHelper.RemoveFromParent(this);
        }

        public void Handle(CloseDetailMessage message)
        {
            Close();
        }

        protected void SetPointer(FrameworkElement pointer, Point pointerPosition)
        {
            var margin = Margin;
            margin.Top = pointerPosition.Y;
            Margin = margin;

            margin = pointer.Margin;
            margin.Left = pointerPosition.X - (pointer.Width / 2);
            pointer.Margin = margin;
        }
    }
}
