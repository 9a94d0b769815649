/*
 * Code-behind for a user control that turns off its horizontal scroll bar through the
 * IHasScrollBarConfig property. It forwards hyperlink navigation requests to OpenUriHelper and the
 * OpenOss routed event to the view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using log4net;

using EvriNia.Main;
using EvriNia.Helper;

namespace EvriNia.Settings
{
	/// <summary>
	/// Interaction logic for AboutView.xaml
	/// </summary>
	public partial class AboutView : UserControl, IHasScrollBarConfig 
	{
		private ScrollBarConfig _scrollBarConfig;
		public AboutView()
		{
			InitializeComponent();
			_scrollBarConfig = new ScrollBarConfig 
			{
				HorizontalScrollBar = false
			};
		}

		/// <summary>
		/// Assumes the DataContext is an AboutViewModel; the cast throws for any other type.
		/// </summary>
		private AboutViewModel ViewModel
		{
			get { return (AboutViewModel)this.DataContext; }
		}

		#region IHasScrollBarConfig Members

		public ScrollBarConfig ScrollBarConfig
		{
			get { return _scrollBarConfig; }
		}


		#endregion

		#region Hyperlink Memebers

		private void NavigateVTWeb(object sender, RequestNavigateEventArgs e)
		{
			OpenUriHelper.OpenVTWeb(e.Uri);
		}

		private void NavigateVTMyWeb(object sender, RequestNavigateEventArgs e)
		{
			OpenUriHelper.OpenVTMyWeb(e.Uri);
		}

		private void OpenOss(object sender, RoutedEventArgs e)
		{
			ViewModel.OpenOss();
		}

		#endregion
	}
}
