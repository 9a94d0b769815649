using System.Windows.Controls;

namespace EvriNia.Routes.Training
{
  /// <summary>
  /// Interaction logic for TrainingPauseView.xaml
  /// </summary>
  public partial class TrainingPauseView : UserControl
  {
    public TrainingPauseView()
    {
      InitializeComponent();
    }
  }
}
