/*
 * Code-behind for the online races right bar; it only loads its markup.
 */
using System.Windows.Controls;
using EvriNia.Controls;

namespace EvriNia.OnlineRaces
{
  public partial class OnlineRacesRightBarView:UserControl
  {
      public OnlineRacesRightBarView()
      {
          InitializeComponent();
      }
  }
}
