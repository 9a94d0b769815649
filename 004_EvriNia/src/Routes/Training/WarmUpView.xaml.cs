/*
 * Declares the ViewMode dependency property, which defaults to WarmUp; WarmUpViewModel.Subscribe
 * copies it to decide whether the dialog acts as warm-up or cool-down. The constructor registers
 * remote control action handling through the helper, once on visibility changes and once on load.
 */
using System.Windows;
using EvriNia.Training;

namespace EvriNia.Routes.Training
{
    /// <summary>
    /// Interaction logic for WarmUpView.xaml
    /// </summary>
    public partial class WarmUpView
    {
        public static readonly DependencyProperty ViewModeProperty = DependencyProperty.Register(
            nameof(ViewMode),
            typeof(WarmUpViewMode),
            typeof(WarmUpView),
            new PropertyMetadata(WarmUpViewMode.WarmUp));

        public WarmUpViewMode ViewMode
        {
            get { return (WarmUpViewMode)GetValue(ViewModeProperty); }
            set { SetValue(ViewModeProperty, value); }
        }

        private readonly RegisterRemoteControlActionHandlerHelper _remoteActionHandlerHelper;

        public WarmUpView()
        {
            this.InitializeComponent();

            _remoteActionHandlerHelper = new RegisterRemoteControlActionHandlerHelper(this);
            _remoteActionHandlerHelper.RegisterByIsVisibleChanged();
            _remoteActionHandlerHelper.RegisterByLoaded();
        }
    }
}
