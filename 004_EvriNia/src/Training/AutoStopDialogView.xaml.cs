using System.Windows;
using System.Windows.Controls;

namespace EvriNia.Training
{
	/// <summary>
	/// Interaction logic for AutoStopDialogView.xaml
	/// </summary>
	public partial class AutoStopDialogView : UserControl
	{
		/// <summary>
		/// Code-behind only loads the markup; InitializeComponent builds the XAML element tree.
		/// </summary>
		public AutoStopDialogView()
		{
			InitializeComponent();
		}
	}
}
