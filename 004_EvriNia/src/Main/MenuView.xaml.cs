/*
 * Code-behind of the menu view; it only loads its XAML content.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvriNia.Main {

	public partial class MenuView : UserControl {
		public MenuView() {
			InitializeComponent();
		}
	}
}
