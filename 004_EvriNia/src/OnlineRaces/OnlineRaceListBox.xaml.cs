/*
 * Code-behind for a list of online races that opens an OnlineRaceDetailView under a clicked item
 * and closes it on a second click. At most one detail stays open: opening one closes any other
 * first, and a DataContext change removes them all. The logged user is looked up only outside the
 * designer, so UnitSystem falls back to Metric at design time.
 */
using alroVel;
using alroVel.OnlineRace;
using alroVel.User;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;

namespace EvriNia.OnlineRaces
{
  public partial class OnlineRaceListBox:UserControl
  {
      private readonly dravivioUser _user;

      public dravivioUser.dravivioUserUnitSystem UnitSystem => _user?.UnitSystem ?? dravivioUser.dravivioUserUnitSystem.Metric;

      public OnlineRaceListBox()
      {
          _user = DesignerProperties.GetIsInDesignMode(this) ?
              null : IoC.Get<dravivioApplicationBackend>().LoggedUser;

          this.InitializeComponent();

      }

      private void thisUC_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
      {
          CloseDetail();
      }

      private void Item_MouseClick(object sender, RoutedEventArgs e)
      {
          if (e.Handled)
              return;
          FrameworkElement fe = (FrameworkElement)sender;

          dravivioOnlineRace race = fe.DataContext as dravivioOnlineRace;
          if (race == null)
              return;

          if (IsDetailOpened(race))
          {
              CloseDetail();
          }
          else
          {
              // Bottom centre of the clicked item in this control's coordinates; OpenDetail then
              // converts it to gPanel coordinates.
              Point position = fe.TranslatePoint(new Point(fe.ActualWidth / 2, fe.ActualHeight), this);
              OpenDetail(position, race);
          }
      }


      public bool IsDetailOpened(dravivioOnlineRace race)
      {
          return gPanel.Children.OfType<OnlineRaceDetailView>().Any((a) => a.Race == race);
      }

      void OpenDetail(Point position, dravivioOnlineRace race)
      {
          CloseDetail();

          position = TranslatePoint(position, gPanel);
          gPanel.Children.Add(new OnlineRaceDetailView(race, position));
      }

      void CloseDetail()
      {
          // Iterates backwards, so RemoveAt does not shift the children still to be visited.
          for (int i = gPanel.Children.Count -1; i>=0 ; i--)
          {
              if (gPanel.Children[i] is OnlineRaceDetailView)
                  gPanel.Children.RemoveAt(i);
          }
      }
  }
}
