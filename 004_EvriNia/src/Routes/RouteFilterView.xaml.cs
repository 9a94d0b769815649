using System.Windows;
using System.Windows.Controls;

namespace EvriNia.Routes
{
	/// <summary>
	/// Interaction logic for RouteFilterView.xaml
	/// </summary>
	public partial class RouteFilterView : UserControl
	{
		/// <summary>
		/// Only builds the tree defined in the XAML.
		/// </summary>
		public RouteFilterView()
		{
			InitializeComponent();
		}
	}
}
