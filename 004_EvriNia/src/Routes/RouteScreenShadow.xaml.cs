using System.Windows;
using System.Windows.Controls;

namespace EvriNia.Routes {
	/// <summary>
	/// Interaction logic for RouteScreenShadow.xaml
	/// </summary>
	public partial class RouteScreenShadow : UserControl {
		/// <summary>
		/// All content of this control comes from its XAML.
		/// </summary>
		public RouteScreenShadow() {
			InitializeComponent();
		}
	}
}
