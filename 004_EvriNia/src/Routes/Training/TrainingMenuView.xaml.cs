/*
 * Code-behind for the training menu; the constructor that takes a training view model passes it to
 * the view's bound menu view model through SetData.
 */
using System.Windows;
using System.Windows.Controls;
using EvriNia.Controls;

namespace EvriNia.Routes.Training
{
	/// <summary>
	/// Interaction logic for TrainingMenuView.xaml
	/// </summary>
	public partial class TrainingMenuView : UserControl
	{
		public TrainingMenuView()
		{
			InitializeComponent();
		}

		public TrainingMenuView(ProfileTrainingViewModel trainingModel)
		{
			InitializeComponent();
			// This runs after InitializeComponent, so the bound model is available.
			this.GetBindModel<TrainingMenuViewModel>().SetData(trainingModel);
		}
	}
}
