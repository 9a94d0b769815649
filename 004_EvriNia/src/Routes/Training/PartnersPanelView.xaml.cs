using System.Windows.Controls;

namespace EvriNia.Routes.Training
{
  /// <summary>
  /// Interaction logic for PartnersPanelView.xaml
  /// </summary>
  public partial class PartnersPanelView : UserControl
  {
    public PartnersPanelView()
    {
      InitializeComponent();
    }
  }
}
