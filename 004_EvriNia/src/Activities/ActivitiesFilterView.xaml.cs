using System.Windows.Controls;

namespace EvriNia.Activities
{
	/// <summary>
	/// Interaction logic for ActivitiesFilterView.xaml
	/// </summary>
	public partial class ActivitiesFilterView : UserControl
	{
		public ActivitiesFilterView()
		{
			// This loads the XAML markup. Named controls are null until it has run.
			this.InitializeComponent();
		}
	}
}
