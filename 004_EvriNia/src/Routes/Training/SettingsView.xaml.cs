/*
 * Code-behind for the training settings view; it only loads the XAML layout.
 */
using System.Windows;
using System.Windows.Controls;
using EvriNia.Settings;
using EvriNia.Controls;
using EvriNia.Properties;

namespace EvriNia.Routes.Training
{
	/// <summary>
	/// Interaction logic for SettingsView.xaml
	/// </summary>
	public partial class SettingsView : UserControl
	{
		public SettingsView()
		{
			InitializeComponent();
		}
	}

}
