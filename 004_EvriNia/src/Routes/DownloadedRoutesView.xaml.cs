/*
 * Hosts the downloaded-routes list together with its right bar and wires them so the right bar's
 * route filter drives the list. The view builds its right bar itself, turns off the main window's
 * horizontal scroll bar, and exposes both through the interfaces the main window reads.
 */
using System.Windows;
using System.Windows.Controls;
using EvriNia.Controls;
using EvriNia.Main;

namespace EvriNia.Routes {

	/// <summary>
	/// Interaction logic for DownloadedRoutesView.xaml
	/// </summary>
	public partial class DownloadedRoutesView : UserControl, IHasMainWindowConfig, IHasRightBar {
		private readonly MainWindowConfig _config;
		private readonly FrameworkElement _rightBar;

		//---------------------------------------------------------------------
		// Constructor
		//---------------------------------------------------------------------
		public DownloadedRoutesView() {
			// The right bar is created first so that its view model, with its RouteFilter, already
			// exists when the list's view model is wired below.
			_rightBar = new DownloadedRoutesRightBarView();
			_config = new MainWindowConfig();
			_config.ScrollBarConfig.HorizontalScrollBar = false;

			InitializeComponent();
			// Runs after InitializeComponent, once this view's bound view model exists; SetData
			// hooks the list's filtering onto the shared filter.
			var routeFilter = VTBind.GetBindModel<DownloadedRoutesRightBarViewModel>(_rightBar).RouteFilter;
			VTBind.GetBindModel<DownloadedRoutesViewModel>(this).SetData(routeFilter);
		}

		//---------------------------------------------------------------------
		// Getters/Setters
		//---------------------------------------------------------------------

		public MainWindowConfig MainWindowConfig {
			get {
				return _config;
			}
		}

		public FrameworkElement RightBar {
			get {
				return _rightBar;
			}
		}




	}
}
