/*
 * Code-behind for the zones and laps view, plus StatisticsZoneItem, a bar entry that pairs a user
 * zone with the time spent in it and its share of the total.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using alroVel.User;
using EvriNia.Training;

namespace EvriNia.Activities.Detail
{
    /// <summary>
    /// Interaction logic for ZonesLapsView.xaml
    /// </summary>
    public partial class ZonesLapsView : UserControl
    {
        public ZonesLapsView()
        {
            InitializeComponent();
        }
    }

    public class StatisticsZoneItem
    {
        public UserZoneViewModel Zone { get; private set; }
        public TimeSpan TimeValue { get; private set; }
        public float PercentValue { get; private set; }

        /// <summary>
        /// Height scales the share against MaxGridHeight, so 0.25 gives 37.5 and 1.0 gives the full
        /// 150.
        /// </summary>
        public double GridHeight
        {
            get { return MaxGridHeight * PercentValue; }
        }

        public double MaxGridHeight { get; } = 150d;

        public StatisticsZoneItem(dravivioUserZone zone, int time, float percent)
        {
            Zone = new UserZoneViewModel(zone);
            // The time argument is read as seconds.
            TimeValue = TimeSpan.FromSeconds(time);
            PercentValue = percent;
        }
    }
}
