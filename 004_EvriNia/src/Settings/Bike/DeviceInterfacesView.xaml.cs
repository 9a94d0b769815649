/*
 * Code-behind for the device interfaces view; it only loads its markup.
 */
using System.Windows.Controls;

namespace EvriNia.Settings.Bike
{
	public partial class DeviceInterfacesView : UserControl
	{
		public DeviceInterfacesView()
		{
			this.InitializeComponent();
		}
	}
}
