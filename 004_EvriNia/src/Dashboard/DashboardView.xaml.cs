/*
 * Hosts the dashboard content and passes its rendered size to the DashboardViewModel held in
 * DataContext, which uses it to decide how many items fit in each row. Loaded sends the first
 * actual size, and every later SizeChanged sends the new size.
 */
using System.Windows;
using System.Windows.Controls;
using EvriNia.Main;
using EvriNia.Settings.Bike;

namespace EvriNia.Dashboard
{
    /// <summary>
    /// Interaction logic for DashboardView.xaml
    /// </summary>
    public partial class DashboardView : UserControl, IHasMainWindowConfig
    {
        public DashboardView()
        {
            InitializeComponent();

            Loaded += DashboardView_Loaded;
            SizeChanged += DashboardView_SizeChanged;
        }

        /// <summary>
        /// Returns a new config on each read, with only the horizontal scroll bar setting assigned,
        /// turned off.
        /// </summary>
        public MainWindowConfig MainWindowConfig
        {
            get
            {
                return new MainWindowConfig
                {
                    ScrollBarConfig= { HorizontalScrollBar = false}
                };
            }
        }
        private DashboardViewModel ViewModel { get { return DataContext as DashboardViewModel; } }
        private void DashboardView_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.SizeChanged(new Size(ActualWidth, ActualHeight));
        }

        private void DashboardView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.SizeChanged(e.NewSize);
            }
        }

    }
}
