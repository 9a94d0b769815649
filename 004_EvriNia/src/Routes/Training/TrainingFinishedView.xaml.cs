/*
 * Code-behind for the training-finished dialog. Once the XAML is loaded, it creates a helper that
 * registers this control for remote-control actions whenever its visibility changes. The field
 * holds that helper for the control's lifetime.
 */
using System.Windows.Controls;
using EvriNia.Training;

namespace EvriNia.Routes.Training
{
  /// <summary>
  /// Interaction logic for TrainingFinishedView.xaml
  /// </summary>
  public partial class TrainingFinishedView : UserControl
  {
    public TrainingFinishedView()
    {
      InitializeComponent();
      
      _remoteActionHandlerHelper = new RegisterRemoteControlActionHandlerHelper(this);
      _remoteActionHandlerHelper.RegisterByIsVisibleChanged();
    }

    private readonly RegisterRemoteControlActionHandlerHelper _remoteActionHandlerHelper;
  }
}
