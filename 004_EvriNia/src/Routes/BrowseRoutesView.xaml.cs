/*
 * Code-behind for the route browsing page: it takes a search bar as its right bar, hides that
 * bar's map button, and exposes a main window configuration whose vertical scroll bar follows the
 * view mode toggle.
 */
#region Using

using System.Windows;
using System.Windows.Controls;
using EvriNia.Controls;
using EvriNia.Main;

#endregion

namespace EvriNia.Routes
{
	public partial class BrowseRoutesView : IHasRightBar, IHasMainWindowConfig
	{
		#region Cosntruction & Destruction

		public BrowseRoutesView() 
		{
			InitializeComponent();
		}

        /// <summary>
        /// searchBar must be a SearchBarView whose DataContext is a SearchBarViewModel. Both scroll
        /// bars start off, and the page is bound to a new BrowseRoutesViewModel built from the
        /// search message.
        /// </summary>
        public BrowseRoutesView(SearchRoutesMessage message, FrameworkElement searchBar)
		{
            _rightBar = searchBar as SearchBarView;

            var searchBarModel = this.RightBar.DataContext as SearchBarViewModel;

            searchBarModel.ShowMapButton = false;

            _mainWindowConfig = new MainWindowConfig
                {
                    ScrollBarConfig = new ScrollBarConfig
                        {
                            HorizontalScrollBar = false,
                            VerticalScrollBar = false
                        }
                };

			InitializeComponent();
			
			VTBind.BindModel(this, new BrowseRoutesViewModel(message));
        }

	    #endregion

        /// <summary>
        /// Checking the view mode adds 20 bottom padding and enables vertical scrolling in the
        /// shared config; unchecking below reverses both.
        /// </summary>
        private void ViewMode_Checked(object sender, RoutedEventArgs e)
        {
            this.Padding = new Thickness(0, 20, 0, 20);

            _mainWindowConfig.ScrollBarConfig.VerticalScrollBar = true;
        }

        private void ViewMode_Unchecked(object sender, RoutedEventArgs e)
        {
            this.Padding = new Thickness(0, 20, 0, 0);
            _mainWindowConfig.ScrollBarConfig.VerticalScrollBar = false;
        }

        #region Properties

        public MainWindowConfig MainWindowConfig
        {
            get { return _mainWindowConfig; }
        }

        public FrameworkElement RightBar
        {
            get
            {
                return _rightBar;
            }
        }

        #endregion

        #region Fields

        private readonly SearchBarView _rightBar;
        
        private readonly MainWindowConfig _mainWindowConfig;
        #endregion
    }
}
