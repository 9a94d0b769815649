/*
 * Fills a statistics view every half second with the main rider's distance, remaining distance,
 * climb, power, speed, heart rate, cadence, stress score, intensity factor and energy, plus the
 * route's slope figures, in the chosen unit system. Initialize must be called to supply the
 * controller and units and start the repeating update; later calls do nothing, and OnDestroy stops
 * the repetition. Missing measures show N/A, except speed and energy, which fall back to 0. On
 * phones SetPhoneSize destroys the cadence, FTP and W/kg tabs and shrinks the grids, and the
 * update skips the fields of those tabs.
 */
using System;
using Assets.Scripts.Utils.Units;
using UnityEngine;
using UnityEngine.UI;
using NLog;

public class StatisticsScript : PhoneSizeScalingScript
{
#region Define

    private const float PhoneSizeScaleValue = 0.7f;
    private const float UpdateInterval = 0.5f;
    private const string NotAvailable = "N/A";

    /// <summary>
    /// Scales x and y and leaves z at 1.
    /// </summary>
    private static readonly Vector3 PhoneSizeScale    = new Vector3(PhoneSizeScaleValue, PhoneSizeScaleValue, 1f);

#endregion

#region Inspector properties

    public StatisticsView view;

#endregion

#region Private fields

    /// <summary>
    /// Set only through Initialize.
    /// </summary>
    private RouteTrainingController     trainingController  = null;
    private UnitSystem                  units               = UnitSystem.Metric;

    private bool                        initialized         = false;

#endregion

#region Constructor, initialization

    public void Initialize(RouteTrainingController trainingController, UnitSystem unitSystem)
    {
        if (initialized)
            return;

        this.trainingController = trainingController;
        this.units              = unitSystem;

        this.initialized        = true;
        
        // The first update runs at once. The method is invoked by name, so renaming
        // UpdateStatistics would silently stop the updates.
        this.InvokeRepeating("UpdateStatistics", 0.0f, UpdateInterval);
    }

    private void OnDestroy()
    {
        this.CancelInvoke("UpdateStatistics");
    }

#endregion

#region Statistics

    private void UpdateStatistics()
    {
        RouteRealRider riderStats = this.trainingController.MainRider;
        // Without a main rider the fields keep their previous values.
        if (riderStats == null)
            return;

        string[] distance = VTUnits.FormatDistanceParts(riderStats.Distance, this.units);
        this.view.Distance.text      = distance[0];
        this.view.DistanceUnits.text = distance[1];

        // Remaining distance is route length minus the rider's route distance.
        string[] distanceToFinish = VTUnits.FormatDistanceParts(this.trainingController.Route.Length - riderStats.RouteDistance, this.units);
        this.view.DistanceToFinish.text      = distanceToFinish[0];
        this.view.DistanceToFinishUnits.text = distanceToFinish[1];

        string[] climb = VTUnits.FormatClimbParts(riderStats.Climb, this.units);
        this.view.ElevationGain.text      = climb[0];
        this.view.ElevationGainUnits.text = climb[1];


        // Average Power
        double avgPower = riderStats.GetAverageValue(SampleType.Power);
        if (!Double.IsNaN(avgPower))
        {
            // For example, 200 W average with a 250 W FTP shows 80 in the %FTP field.
            this.view.AvgPower.text = VTUnits.FormatPowerParts(avgPower)[0];

            // wp/kg
            if (this.view.WpKgTab != null)
                this.view.AvgWpKg.text = (avgPower / riderStats.Weight).ToString("0.00");

            // %ftp
            if (this.view.FtpTab != null)
                this.view.AvgFTP.text = (avgPower / riderStats.FTP * 100).ToString("0");
        }
        else
        {
            this.view.AvgPower.text = NotAvailable;
            if (this.view.WpKgTab != null)
                this.view.AvgWpKg.text  = NotAvailable;

            if (this.view.FtpTab != null)
                this.view.AvgFTP.text   = NotAvailable;
        }

        // Max Power
        double minPower, maxPower;
        if (riderStats.GetExtremeValues(SampleType.Power, out minPower, out maxPower))
        {
            this.view.MaxPower.text = VTUnits.FormatPowerParts(maxPower)[0];

            // wp/kg
            if (this.view.WpKgTab != null)
                this.view.MaxWpKg.text  = (maxPower / riderStats.Weight).ToString("0.00");

            // %ftp
            if (this.view.FtpTab != null)
                this.view.MaxFTP.text   = (maxPower / riderStats.FTP * 100).ToString("0");
        }
        else
        {
            this.view.MaxPower.text = NotAvailable;
            if (this.view.WpKgTab != null)
                this.view.MaxWpKg.text  = NotAvailable;

            if (this.view.FtpTab != null)
                this.view.MaxFTP.text   = NotAvailable;
        }

        // Average Speed
        Double avgSpeed = riderStats.GetAverageValue(SampleType.Speed);
        if (Double.IsNaN(avgSpeed))
            avgSpeed = 0;
        string[] averageSpeed = VTUnits.FormatSpeedParts(avgSpeed, this.units);
        this.view.AvgSpeed.text         = averageSpeed[0];
        this.view.SpeedUnits.text       = averageSpeed[1];

        // Max Speed
        if (!riderStats.GetExtremeValues(SampleType.Speed, out minPower, out maxPower))
            maxPower = 0;

        // maxPower holds the maximum speed here, since the min/max variables are reused for speed,
        // heart rate and cadence.
        string[] maxSpeed = VTUnits.FormatSpeedParts(maxPower, this.units);
        this.view.MaxSpeed.text         = maxSpeed[0];

        // Slope figures come from the route, not from the rider's samples.
        string[] averageSlope = VTUnits.FormatSlopeParts(this.trainingController.Route.AverageSlope);
        this.view.AvgSlope.text = averageSlope[0];

        string[] maxSlope = VTUnits.FormatSlopeParts(this.trainingController.Route.MaxSlope);
        this.view.MaxSlope.text = maxSlope[0];

        // Average Heart Rate
        double avgHeartRate = riderStats.GetAverageValue(SampleType.HeartRate);
        if (!Double.IsNaN(avgHeartRate))
        {
            string[] averageHeartRate = VTUnits.FormatHeartRateParts(avgHeartRate);
            this.view.AvgHeartRate.text = averageHeartRate[0];
        }
        else
            this.view.AvgHeartRate.text = NotAvailable;

        // Max Heart Rate
        if (riderStats.GetExtremeValues(SampleType.HeartRate, out minPower, out maxPower))
        {
            string[] maxHeartRate = VTUnits.FormatHeartRateParts(maxPower);
            this.view.MaxHeartRate.text = maxHeartRate[0];
        }
        else
            this.view.MaxHeartRate.text = NotAvailable;

        // Average Cadence
        if (this.view.CadenceTab != null)
        {
            // Cadence is read only while its tab exists.
            double avgCadence = riderStats.GetAverageValue(SampleType.Cadence);
            if (!Double.IsNaN(avgCadence))
            {
                string[] averageCadence = VTUnits.FormatCadenceParts(avgCadence);
                this.view.AvgCadence.text = averageCadence[0];
            }
            else
                this.view.AvgCadence.text = NotAvailable;

            // Max Cadence
            if (riderStats.GetExtremeValues(SampleType.Cadence, out minPower, out maxPower))
            {
                string[] maxCadence = VTUnits.FormatCadenceParts(maxPower);
                this.view.MaxCadence.text = maxCadence[0];
            }
            else
                this.view.MaxCadence.text = NotAvailable;
        }
        
        
        double tss = riderStats.TrainingStressScore;
        if (!Double.IsNaN(tss))
            this.view.TSS.text = tss.ToString("0.00");
        else
            this.view.TSS.text = NotAvailable;

        
        double ifCurrent = riderStats.IntesityFactor;
        if (!Double.IsNaN(ifCurrent))
            this.view.IF.text = ifCurrent.ToString("0.00");
        else   
            this.view.IF.text = NotAvailable;


        double energy = riderStats.Work;
        if (!Double.IsNaN(energy))
        {
            // Work is converted from joules to kilojoules and shown as a whole number; NaN shows 0
            // rather than N/A.
            var convertedEnergy = UnitConverter.ConvertEnergy(energy, Unit.Joule, Unit.Kilojoule);
            this.view.Energy.text = convertedEnergy.ToString("0");
        }
        else
            this.view.Energy.text = "0";
    }

#endregion

    public override void SetPhoneSize()
    {
        Destroy(this.view.CadenceTab.gameObject);
        Destroy(this.view.FtpTab.gameObject);
        Destroy(this.view.WpKgTab.gameObject);

        // cellSize is a copied struct: the activity grid gets the narrowed width at full height,
        // and the height is scaled only afterwards for the route grid.
        var cellSize = this.view.activityStatsItems.cellSize;
        cellSize.x *= PhoneSizeScaleValue;
        foreach (var tab in this.view.Tabs)
        {
            tab.GetComponent<RectTransform>().localScale = PhoneSizeScale;
        }

        this.view.activityStatsItems.cellSize = cellSize;
        cellSize.y *= PhoneSizeScaleValue;
        this.view.routeStatsItems.cellSize = cellSize;

        view.routeStats.spacing = 0f;
        view.activityStats.spacing = 0f;
        view.stats.spacing = 0f;
        view.routeStats.padding.top = 50;
    }
}
