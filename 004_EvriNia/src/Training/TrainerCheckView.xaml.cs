using System.Windows;
using System.Windows.Controls;

namespace EvriNia.Training
{
	/// <summary>
	/// Interaction logic for TrainerCheckView.xaml
	/// </summary>
	public partial class TrainerCheckView : UserControl
	{
		public TrainerCheckView()
		{
			// Code-behind only loads the markup; InitializeComponent builds the XAML element tree.
			InitializeComponent();
		}
	}

}
