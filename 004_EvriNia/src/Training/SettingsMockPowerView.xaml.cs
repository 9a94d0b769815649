using System.Windows;
using System.Windows.Controls;

namespace EvriNia.Training
{
	/// <summary>
	/// Interaction logic for SettingsMockPowerView.xaml
	/// </summary>
	public partial class SettingsMockPowerView : UserControl
	{
		public SettingsMockPowerView()
		{
			// Code-behind only loads the markup; InitializeComponent builds the XAML element tree.
			InitializeComponent();
		}
	}

}
