/*
 * Code-behind for the workout list view that gives the main window a config with the horizontal
 * scroll bar turned off, supplies a right bar, and passes the view-more click to its view model.
 */
using System.Windows;
using System.Windows.Controls;

using EvriNia.Main;

namespace EvriNia.Workouts.Tp
{
    /// <summary>
    /// Interaction logic for TpWodListView.xaml
    /// </summary>
    public partial class TpWodListView : UserControl, IHasRightBar, IHasMainWindowConfig
    {
        public TpWodListView()
        {
            this.MainWindowConfig = new MainWindowConfig()
            {
                ScrollBarConfig = new ScrollBarConfig()
                    {
                        HorizontalScrollBar = false
                    }
            };
            // Both properties are assigned before InitializeComponent, so they already hold values
            // while the XAML is being loaded.
            this.RightBar = new TpWodListRightBarView();
            InitializeComponent();
        }

        public MainWindowConfig MainWindowConfig { get; private set; }

        public FrameworkElement RightBar { get; private set; }

        /// <summary>
        /// Null whenever DataContext is not a TpWodListViewModel, because of the as-cast.
        /// </summary>
        private TpWodListViewModel ViewModel
        {
            get { return this.DataContext as TpWodListViewModel; }
        }

        private void ClickViewMore(object sender, RoutedEventArgs e)
        {
            ViewModel.ViewMore();
        }
    }
}
