// Stands in for Caliburn.Micro's IViewAware and ViewAware: a view model that knows the view it is bound to.
namespace Caliburn.Micro
{
    public interface IViewAware
    {
        void AttachView(object view, object context);

        object GetView();
    }

    public class ViewAware : PropertyChangedBase, IViewAware
    {
        private object _view;

        public void AttachView(object view, object context)
        {
            _view = view;
            OnViewAttached(view, context);
        }

        public object GetView()
        {
            return _view;
        }

        protected virtual void OnViewAttached(object view, object context)
        {
        }
    }
}
