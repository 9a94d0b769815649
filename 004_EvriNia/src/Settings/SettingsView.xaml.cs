/*
 * Code-behind for a tabbed settings control. The string constructor runs the default one, then
 * selects the tab with that name and throws ArgumentException when no tab matches.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using EvriNia.Helper;

namespace EvriNia.Settings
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

		public SettingsView(string tabName) : this()
		{
			TabItem tabItem = tabControl.FindTabItemByName(tabName);
			if (tabItem == null) throw new ArgumentException("TabItem not found, name=" + tabName);
			tabControl.SelectedItem = tabItem;
		}
	}
}
