using System.Windows.Controls;

namespace EvriNia.Routes.Training
{
  /// <summary>
  /// Interaction logic for RouteResultsView.xaml
  /// </summary>
  public partial class RouteResultsView : UserControl
  {
    public RouteResultsView()
    {
      InitializeComponent();
    }
  }
}
