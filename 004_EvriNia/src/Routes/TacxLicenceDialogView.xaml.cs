/*
 * Code-behind for the TACX licence dialog content: it turns off the horizontal scroll bar for its
 * host and exposes its DataContext as the dialog's view model.
 */
using System.Windows.Controls;
using EvriNia.Main;

namespace EvriNia.Routes {
	/// <summary>
	/// Interaction logic for TacxLicenceDialogView.xaml
	/// </summary>
	public partial class TacxLicenceDialogView : UserControl, IHasScrollBarConfig {
		private readonly ScrollBarConfig _scrollBarConfig;

		public TacxLicenceDialogView() {
			InitializeComponent();
			_scrollBarConfig = new ScrollBarConfig() {
				HorizontalScrollBar = false
			};
		}

		public ScrollBarConfig ScrollBarConfig {
			get { return _scrollBarConfig; }
		}

		public TacxLicenceDialogViewModel ViewModel {
			// Throws InvalidCastException if the DataContext is of another type.
			get { return (TacxLicenceDialogViewModel)DataContext;  }
		}
	}
}
