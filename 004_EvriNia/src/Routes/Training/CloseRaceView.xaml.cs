/*
 * Code-behind for the close-race dialog. Once the XAML is loaded, a helper registers this control
 * for remote-control actions according to its visibility changes. The field keeps that helper
 * alive.
 */
using System.Windows.Controls;
using EvriNia.Training;

namespace EvriNia.Routes.Training
{
  /// <summary>
  /// Interaction logic for CloseRaceView.xaml
  /// </summary>
  public partial class CloseRaceView : UserControl
  {
    public CloseRaceView()
    {
      InitializeComponent();

      _remoteActionHandlerHelper = new RegisterRemoteControlActionHandlerHelper(this);
      _remoteActionHandlerHelper.RegisterByIsVisibleChanged();
    }

    private readonly RegisterRemoteControlActionHandlerHelper _remoteActionHandlerHelper;
  }
}
