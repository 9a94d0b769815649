/*
 * Smaller variant of the device filter indicator with the same logic. A DataContext change runs
 * Refresh, which reads the filter, counting a null or non-filter DataContext as Off, and makes
 * trainerSmart visible only for filters other than Off.
 */
using System.Windows;
using System.Windows.Controls;
using alroVel.OnlineRace;
using EvriNia.Helper;

namespace EvriNia.OnlineRaces
{
        public partial class DeviceFilterControlSmall : UserControl
        {
                public DeviceFilterControlSmall()
                {
                        InitializeComponent();
                        DataContextChanged += DeviceFilterControl_DataContextChanged;
                }

                dravivioOnlineRaceDeviceFilter DeviceFilter => DataContext is dravivioOnlineRaceDeviceFilter ? (dravivioOnlineRaceDeviceFilter) DataContext : dravivioOnlineRaceDeviceFilter.Off;

                void DeviceFilterControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
                {
                        Refresh();
                }

                void Refresh()
                {
                        dravivioOnlineRaceDeviceFilter filter = DeviceFilter;
                        // Example: a DataContext of Off and a DataContext holding an unrelated
                        // object both produce BoolToVisibility(false).
                        trainerSmart.Visibility = UIHelper.BoolToVisibility(filter != dravivioOnlineRaceDeviceFilter.Off);
                }
        }
}
