/*
 * Serializable bundle of Text fields, tab canvases and layout groups for the statistics screen,
 * written by StatisticsScript. As a struct, copies hold the same object references but separate
 * fields.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public struct StatisticsView
{
    public Text             Distance;
    public Text             DistanceUnits;

    public Text             DistanceToFinish;
    public Text             DistanceToFinishUnits;

    public Text             ElevationGain;
    public Text             ElevationGainUnits;

    public Text             TSS;
    public Text             IF;
    public Text             AvgPower;
    public Text             MaxPower;

    public Text             AvgSpeed;
    public Text             MaxSpeed;
    public Text             SpeedUnits;

    public Text             AvgSlope;
    public Text             MaxSlope;

    public Text             AvgWpKg;
    public Text             MaxWpKg;
    public Text             Energy;

    public Text             AvgHeartRate;
    public Text             MaxHeartRate;

    public Text             AvgCadence;
    public Text             MaxCadence;

    public Text             AvgFTP;
    public Text             MaxFTP;

    public Canvas DistanceTab;
    public Canvas DistanceToFinishTab;
    public Canvas ElevationGainTab;

    public Canvas SlopeTab;
    
    public Canvas PowerTab;
    /// <summary>
    /// The W/kg, FTP and cadence tabs can be destroyed on phones, so their Text fields are written
    /// only after null checks.
    /// </summary>
    public Canvas WpKgTab;
    public Canvas FtpTab;
    public Canvas TssTab;
    
    public Canvas SpeedTab;
    public Canvas EnergyTab;
    
    public Canvas HeartRateTab;
    public Canvas CadenceTab;

    /// <summary>
    /// Grids whose cell sizes SetPhoneSize shrinks on phones.
    /// </summary>
    public GridLayoutGroup routeStatsItems;
    public GridLayoutGroup activityStatsItems;

    public VerticalLayoutGroup stats;
    public VerticalLayoutGroup routeStats;
    public VerticalLayoutGroup activityStats;

    /// <summary>
    /// Builds a new list of all twelve tab fields on every access, in fixed order, so changing the
    /// list leaves the view untouched; entries may be null.
    /// </summary>
    public List<Canvas> Tabs
    {
        get
        {
            var tabs = new List<Canvas>();
            tabs.Add(DistanceTab);
            tabs.Add(DistanceToFinishTab);
            tabs.Add(ElevationGainTab);
            tabs.Add(SlopeTab);
            tabs.Add(PowerTab);
            tabs.Add(WpKgTab);
            tabs.Add(FtpTab);
            tabs.Add(TssTab);
            tabs.Add(SpeedTab);
            tabs.Add(EnergyTab);
            tabs.Add(HeartRateTab);
            tabs.Add(CadenceTab);
            return tabs;
        }
    }
}
