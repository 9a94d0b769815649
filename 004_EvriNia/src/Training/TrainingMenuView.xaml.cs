using System.Windows;
using System.Windows.Controls;

namespace EvriNia.Training
{
	/// <summary>
	/// Interaction logic for TrainingMenuView.xaml
	/// </summary>
	public partial class TrainingMenuView : UserControl
	{
		public TrainingMenuView()
		{
			// Code-behind only loads the markup; InitializeComponent builds the XAML element tree.
			InitializeComponent();
		}
	}

}
