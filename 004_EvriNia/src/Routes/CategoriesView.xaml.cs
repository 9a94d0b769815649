/*
 * Shows the category list with a search bar as its right bar and a main-window config that turns
 * off the horizontal scroll bar; both are built before InitializeComponent and exposed through the
 * right-bar and window-config interfaces.
 */
using System.Windows;
using System.Windows.Controls;
using EvriNia.Main;

namespace EvriNia.Routes
{
    /// <summary>
    /// Interaktionslogik für CategoriesView.xaml
    /// </summary>
    public partial class CategoriesView : UserControl, IHasRightBar, IHasMainWindowConfig
    {
        private SearchBarView _searchBar;
        private MainWindowConfig _config;

        public CategoriesView()
        {
            _searchBar = new SearchBarView();
            _config = new MainWindowConfig
            {
                ScrollBarConfig = new ScrollBarConfig { HorizontalScrollBar = false }
            };
            InitializeComponent();
        }

        public MainWindowConfig MainWindowConfig => _config;

        public FrameworkElement RightBar => _searchBar;
    }
}
