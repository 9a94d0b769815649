/*
 * Builds a user with power and heart-rate zones and a ten-minute ride sampled once per second. It
 * then recomputes its statistics and checks work, normalized power, IF, TSS, peaks, surges, time
 * in zones and per-attribute figures. A second ride that ends at zero watts checks the zero-power
 * time and its share.
 */
using System;
using System.Linq;
using alroVel.Activity;
using alroVel.Activity.Statistic;
using alroVel.User;
using Xunit;

namespace alroVel.Tests
{
    public class StatisticsTests
    {
        /// <summary>
        /// Zones are numbered from 1 in the order the thresholds are given.
        /// </summary>
        private static dravivioUserZonesSettings Zones(dravivioUserZonesSettings.dravivioUserZonesSettingsType type, params int[] thresholds)
        {
            var settings = new dravivioUserZonesSettings(type);
            for (int i = 0; i < thresholds.Length; i++)
                settings.Zones.Add(new dravivioUserZone(i + 1, thresholds[i]));
            return settings;
        }

        [Fact]
        public void StatisticsOfARideFromItsTimeSeries()
        {
            var user = new dravivioUser { FTP = 250, Weight = 75 };
            user.ZonesSettings.Add(Zones(dravivioUserZonesSettings.dravivioUserZonesSettingsType.Power, 150, 300, 2000));
            user.ZonesSettings.Add(Zones(dravivioUserZonesSettings.dravivioUserZonesSettingsType.HeartRate, 130, 160, 220));
            var activity = new dravivioActivity(user);
            var power = new dravivioActivityTimeseries(dravivioAttribute.Power);
            // There are 600 one-second samples, so work is 100·300 + 400·60 + 200·240 = 102000 J,
            // which is asserted as 102.
            power.AddValueRange(Enumerable.Repeat(100f, 300).Concat(Enumerable.Repeat(400f, 60)).Concat(Enumerable.Repeat(200f, 240)));
            var heart = new dravivioActivityTimeseries(dravivioAttribute.HeartRate);
            heart.AddValueRange(Enumerable.Repeat(120f, 300).Concat(Enumerable.Repeat(170f, 300)));
            activity.Timeseries.Add(power);
            activity.Timeseries.Add(heart);

            dravivioActivityStatistic statistic = activity.Statistic;
            statistic.RecomputeAll(activity, user);

            Assert.Equal(102, statistic.Work, 6);
            Assert.Equal(231.302, statistic.NormalizedPower, 3);
            // IF is normalized power divided by the FTP of 250.
            Assert.Equal(231.302 / 250, statistic.IF, 5);
            // 600 s is one sixth of an hour, so TSS is 600/3600 · 100 · IF².
            Assert.Equal(600 / 3600.0 * 100 * statistic.IF * statistic.IF, statistic.TSS, 9);
            // A 300 s window covering the minute at 400 W and the 240 s at 200 W averages (24000 +
            // 48000) / 300 = 240.
            Assert.Equal(new[] { 400.0, 400, 400, 240 }, statistic.PowerPeaks.Take(4).Select(p => p.PeakValue));
            Assert.Equal(new[] { 1, 0, 0, 0 }, statistic.PowerSurges.Select(s => s.SurgesCount));
            // With thresholds 150, 300 and 2000, the 100 W samples fall in zone 1 (300 s), the 200
            // W samples in zone 2 (240 s) and the 400 W samples in zone 3 (60 s).
            Assert.Equal(new[] { 300, 240, 60 }, statistic.PowerZonesStatistic.TimeInZones);
            // 120 bpm falls in zone 1 and 170 bpm in zone 3 (above 160), which leaves zone 2
            // empty.
            Assert.Equal(new[] { 300, 0, 300 }, statistic.HeartRateZonesStatistic.TimeInZones);

            dravivioAttributeStatistic hr = statistic.AttributesStatistics.GetStatisticForAttribute(dravivioAttribute.HeartRate);
            Assert.Equal(600, hr.Count);
            Assert.Equal(120 * 300 + 170 * 300, hr.Sum);
            // The average is (36000 + 51000) / 600 = 145.
            Assert.Equal(145, hr.Average);
            Assert.Equal(170, hr.Max);
            Assert.Equal(120, hr.Min);

            // a ride that ends with a minute at no power: that minute is its share of zero watts
            var stopped = new dravivioActivity(user);
            var stoppedPower = new dravivioActivityTimeseries(dravivioAttribute.Power);
            stoppedPower.AddValueRange(Enumerable.Repeat(200f, 240).Concat(Enumerable.Repeat(0f, 60)));
            stopped.Timeseries.Add(stoppedPower);
            stopped.Statistic.RecomputeAll(stopped, user);
            Assert.Equal(TimeSpan.FromSeconds(60), stopped.Statistic.ZeroWatsTime);
            // The 60 zero samples out of 300 make 20 percent.
            Assert.Equal(20, stopped.Statistic.ZeroWatsPercent, 3);
        }
    }
}
