/*
 * Base class for the training dialogs. It resolves the event aggregator from the IoC container at
 * construction and exposes a CollapsePanel flag that raises a change notification whenever it is
 * set.
 */
using Caliburn.Micro;

namespace EvriNia.Routes.Training
{
  public class BaseDialogViewModel : ViewAware
  {
    protected bool _collapsePanel;
    protected readonly IEventAggregator messenger;

    public bool CollapsePanel
    {
      get { return _collapsePanel; }
      set
      {
        _collapsePanel = value;
        NotifyOfPropertyChange(() => CollapsePanel);
      }
    }

    public BaseDialogViewModel()
    {
      messenger = IoC.Get< IEventAggregator >();
    }
  }
}
