using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;

namespace EvriNia.Settings
{
	/// <summary>
	/// Interaction logic for SystemInfoView.xaml
	/// </summary>
	public partial class SystemInfoView : UserControl
	{
		public SystemInfoView()
		{
			InitializeComponent();
		}

		private SystemInfoViewModel ViewModel { get { return this.DataContext as SystemInfoViewModel; } }

		private void CopyClipboard_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			ExecuteRoutedCommand(ApplicationCommands.SelectAll, fdsvSystemInfo);
			ExecuteRoutedCommand(ApplicationCommands.Copy, fdsvSystemInfo);
			ExecuteRoutedCommand(EditingCommands.SelectToDocumentStart, fdsvSystemInfo);
		}

		private void ExecuteRoutedCommand(RoutedCommand command, IInputElement target)
		{
			if (command.CanExecute(null, target))
				command.Execute(null, target);
		}

		private void ProxySettings_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			ViewModel.OpenSystemProxySettings();
		}
	}
}
