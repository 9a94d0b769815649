/*
 * Pre-training screen for an online race, with its own right bar. The race constructor binds a new
 * PretrainingViewModel; the parameterless one leaves binding to the caller.
 */
using System.Windows;
using System.Windows.Controls;
using alroVel.OnlineRace;
using EvriNia.Controls;
using EvriNia.Main;
using EvriNia.Training;

namespace EvriNia.OnlineRaces
{
  public partial class PretrainingView:UserControl, IHasRightBar
  {
      private readonly PretrainingRightBarView _rightBar;
      
    public FrameworkElement RightBar => _rightBar;

    public PretrainingView()
    {
      InitializeComponent();
      _rightBar = new PretrainingRightBarView();
    }

      public PretrainingView(dravivioOnlineRace race):this()
      {
          VTBind.BindModel(this, new PretrainingViewModel(race));
      }
  }
}
