/*
 * Shows the detail screen for one activity. The constructor builds a right-bar view for the same
 * activity and binds an ActivityDetailViewModel before InitializeComponent runs, and RightBar
 * hands out that prebuilt right-bar view.
 */
using System.Windows;
using System.Windows.Controls;
using alroVel.Activity;
using EvriNia.Controls;
using EvriNia.Main;

namespace EvriNia.Activities.Detail
{
    /// <summary>
    /// Interaction logic for ActivityDetailView.xaml
    /// </summary>
    public partial class ActivityDetailView : UserControl, IHasRightBar
    {
        private readonly ActivityRightBarView _rightBar;

        public ActivityDetailView(dravivioActivity activity, bool fromRouteTraining = false)
        {
            _rightBar = new ActivityRightBarView(activity);
            this.BindModel(new ActivityDetailViewModel(activity, fromRouteTraining));
            InitializeComponent();
        }

        public FrameworkElement RightBar { get { return _rightBar; } }
    }
}
