/*
 * Shows an activity's graph page: on load it publishes a "graph" content request through the event
 * aggregator, and when a SetActivityMessage arrives it builds a StaticGraphViewModel for the view
 * to bind to.
 */
using Caliburn.Micro;
using alroVel.Activity;

namespace EvriNia.Activities.Detail
{
    public class GraphPageViewModel : SubscribedViewModelBase, IHandle<SetActivityMessage>
    {
        private StaticGraphViewModel _graph;

        public StaticGraphViewModel Graph
        {
            get
            {
                return _graph;
            }
            set
            {
                if (_graph != value)
                {
                    _graph = value;
                    NotifyOfPropertyChange(() => Graph);
                }
            }
        }

        protected override void DoLoad()
        {
            base.DoLoad();
            _messenger.PublishOnUIThread(new RequestContentMessage("graph"));
        }

        public void Handle(SetActivityMessage message)
        {
            // If the activity has no time-series duration, Graph is left as it was, so the view
            // keeps the previous graph or stays null.
            if (message.Activity.TimeseriesDuration().TotalSeconds > 0)
            {
                Graph = new StaticGraphViewModel(message.Activity);
            }
        }
    }
}
