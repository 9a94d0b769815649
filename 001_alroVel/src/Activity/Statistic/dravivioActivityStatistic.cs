/*
 * Accumulates an activity's statistics step by step as its timeseries grow. It tracks total work,
 * normalized power with intensity factor and TSS, power surges and peaks, time in power and
 * heart-rate zones, and per-attribute sums. Refresh reads only the seconds beyond _countedTime, a
 * counter the power and heart-rate paths share, and hands that new slice to each child statistic,
 * which keeps its own running state. Zone statistics, FTP and weight come from InitByUser, so a
 * user must be supplied through the constructor or RecomputeAll before Refresh meets new power or
 * heart-rate data. A final Refresh freezes the object until RecomputeAll clears it and recomputes.
 */
using alroVel.IO;
using alroVel.User;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace alroVel.Activity.Statistic
{
    public class dravivioActivityStatistic
    {
        /// <summary>
        /// Seconds already consumed from the timeseries, with each sample counted as one second.
        /// </summary>
        private int _countedTime = 0;
        /// <summary>
        /// Starts false. A final Refresh sets it, after which further Refresh calls return at once.
        /// </summary>
        private bool _finalized = 0 == 1;

        private float ftp = 0;
        private float weight = 0;

        /// <summary>
        /// Sum of all power samples, with NaN counted as 0.
        /// </summary>
        private double _powerSum = 0;

        private List<dravivioActivitySurge> _powerSurges = new List<dravivioActivitySurge>();
        private List<dravivioActivityPeakValue> _powerPeaks = new List<dravivioActivityPeakValue>();

        private dravivioActivityNormalizeValue _powerNormalize = null;
        private dravivioActivityAtributeStatistic _attributesStatistics = new dravivioActivityAtributeStatistic();

        private dravivioActivityZoneStatistic _powerZoneStat;
        private dravivioActivityZoneStatistic _hrmZoneStat;

        public double PowerSum { get { return _powerSum; } set { _powerSum = value; } }
        public bool Finalized { get { return _finalized; } set { _finalized = value; } }

        public float UserFTP { get { return ftp; } set { ftp = value; } }
        public float UserWeight { get { return weight; } set { weight = value; } }

        public dravivioActivityAtributeStatistic AttributesStatistics { get { return _attributesStatistics; } set { _attributesStatistics = value; } }

        public dravivioActivityZoneStatistic PowerZonesStatistic { get { return _powerZoneStat; } set { _powerZoneStat = value; } }
        public dravivioActivityZoneStatistic HeartRateZonesStatistic { get { return _hrmZoneStat; } set { _hrmZoneStat = value; } }

        public dravivioActivityNormalizeValue PowerNormalizeCounter { get { return _powerNormalize; } set { _powerNormalize = value; } }

        [System.Xml.Serialization.XmlIgnore]
        public double NormalizedPower { get { return (_powerNormalize != null) ? _powerNormalize.NormalizedValue : 0; } }

        [System.Xml.Serialization.XmlIgnore]
        public double IF { get { return (_powerNormalize != null && ftp > 0) ? _powerNormalize.NormalizedValue / ftp : 0; } }

        //in kJ
        public double Work { get { return this._powerSum / 1000; } }

        [System.Xml.Serialization.XmlIgnore]
        public double TSS { get { return (_countedTime / (60 * 60.0)) * 100 * Math.Pow(IF, 2); } }

        public List<dravivioActivitySurge> PowerSurges { get { return _powerSurges; } }
        public List<dravivioActivityPeakValue> PowerPeaks { get { return _powerPeaks; } }

        [System.Xml.Serialization.XmlIgnore]
        public float ZeroWatsPercent { get { return _powerNormalize != null ? _powerNormalize.ZeroValueTimePercent : 0; } }

        [System.Xml.Serialization.XmlIgnore]
        public TimeSpan ZeroWatsTime { get { return _powerNormalize != null ? _powerNormalize.ZeroValueTime : TimeSpan.Zero; } }
      
        /// <summary>
        /// The setter truncates to whole seconds, so 90.9 s becomes 90.
        /// </summary>
        public TimeSpan CountedTime { get { return TimeSpan.FromSeconds(_countedTime); } set { _countedTime = (int)value.TotalSeconds; } }

        #region Constructor
        public dravivioActivityStatistic()
        {
        }

        public dravivioActivityStatistic(User.dravivioUser user) : this()
        {
            InitByUser(user);
        }
        #endregion

        #region Refresh

        public void Refresh(dravivioActivity activity, bool final = false)
        {
            Refresh(activity, null, final);
        }

        /// <summary>
        /// The code treats the start of each Values list as the most recent samples. The first
        /// durationPower − _countedTime values count as new and are written into pwr from its last
        /// slot backwards, so pwr runs from oldest to newest. For example, with 60 seconds counted
        /// and 65 power values, pwr gets 5 entries and _countedTime becomes 65. For a lap, the
        /// series is reversed, the lap start is skipped and the lap duration is taken.
        /// </summary>
        public void Refresh(dravivioActivity activity, dravivioActivityLap lap, bool final = false)
        {
            if (_finalized)
                return;

            float[] pwr = null;
            float[] hr = null;
            // final is recorded before any work. This call's data is still processed, but the next
            // call will not be.
            _finalized = final;

            int lengthOfData = 0;

            IEnumerable<float> powerTmp = null;
            int durationPower = 0;

            dravivioActivityTimeseries powerTs = activity.GetTimeseries(dravivioAttribute.Power);
            
            if (powerTs != null)
            {
                if (lap == null)
                {
                    powerTmp = powerTs.Values;
                    durationPower = powerTs.Values.Count;
                }
                else
                {
                    powerTmp = powerTs.Values.Reverse().Skip((int)lap.StartTime).Take((int)lap.Duration);
                    durationPower = (int)lap.Duration;
                }
            }

            // Does nothing when the series is no longer than what was already counted, which also
            // ignores a series that has shrunk.
            if (powerTmp != null && durationPower > _countedTime)      //=> nova data jsou k dispozici
            {
                pwr = new float[durationPower - _countedTime];
                lengthOfData = pwr.Length;

                int i = pwr.Length - 1;
                foreach (var val in powerTmp)
                {
                    // NaN samples count as 0 both in the slice and in the sum. If powerTmp has
                    // fewer values than pwr, the remaining slots stay 0.
                    pwr[i] = float.IsNaN(val) ? 0 : val;
                    _powerSum += float.IsNaN(val) ? 0 : val;
                    i--;

                    if (i == -1)
                        break;
                }

                _countedTime += pwr.Length;

                // On the first pass each child is built from the whole power sequence. Later
                // passes hand it only the new slice pwr.
                if (this._powerNormalize == null)     //Prvni vypocet
                    _powerNormalize = new dravivioActivityNormalizeValue(dravivioAttribute.Power, powerTmp, 30);
                else
                    _powerNormalize.Refresh(pwr, final);


                if (_powerSurges.Count == 0)
                {
                    // Four surge bands scaled by body weight, each passed as upper bound then
                    // lower bound: 4–6, 6–8, 8–10 and 10–1000 times UserWeight. At 70 kg the first
                    // band spans 280 to 420 W.
                    int koeff = 1;      

                    _powerSurges.Add(new dravivioActivitySurge(dravivioAttribute.Power, powerTmp, 6 * koeff * UserWeight, 4 * koeff * UserWeight, final));
                    _powerSurges.Add(new dravivioActivitySurge(dravivioAttribute.Power, powerTmp, 8 * koeff * UserWeight, 6 * koeff * UserWeight, final));
                    _powerSurges.Add(new dravivioActivitySurge(dravivioAttribute.Power, powerTmp, 10 * koeff * UserWeight, 8 * koeff * UserWeight, final));
                    _powerSurges.Add(new dravivioActivitySurge(dravivioAttribute.Power, powerTmp, 1000 * koeff * UserWeight, 10 * koeff * UserWeight, final));
                }
                else
                {
                    foreach (dravivioActivitySurge surge in _powerSurges)
                        surge.Refresh(pwr, final);
                }

                if (_powerPeaks.Count == 0)
                {
                    // Peak windows of 5 s, 30 s, and 1, 5, 20, 30 and 60 minutes.
                    _powerPeaks.Add(new dravivioActivityPeakValue(dravivioAttribute.Power, powerTmp, TimeSpan.FromSeconds(5)));
                    _powerPeaks.Add(new dravivioActivityPeakValue(dravivioAttribute.Power, powerTmp, TimeSpan.FromSeconds(30)));
                    _powerPeaks.Add(new dravivioActivityPeakValue(dravivioAttribute.Power, powerTmp, TimeSpan.FromSeconds(60)));
                    _powerPeaks.Add(new dravivioActivityPeakValue(dravivioAttribute.Power, powerTmp, TimeSpan.FromSeconds(300)));
                    _powerPeaks.Add(new dravivioActivityPeakValue(dravivioAttribute.Power, powerTmp, TimeSpan.FromSeconds(1200)));
                    _powerPeaks.Add(new dravivioActivityPeakValue(dravivioAttribute.Power, powerTmp, TimeSpan.FromSeconds(1800)));
                    _powerPeaks.Add(new dravivioActivityPeakValue(dravivioAttribute.Power, powerTmp, TimeSpan.FromSeconds(3600)));
                }
                else
                {
                    foreach (dravivioActivityPeakValue peak in _powerPeaks)
                        peak.Refresh(pwr, final);
                }
            }

            dravivioActivityTimeseries HrTs = activity.GetTimeseries(dravivioAttribute.HeartRate);
            int durationHr = 0;
            IEnumerable<float> hrTmp = null;
            

            if (HrTs != null)
            {
                if (lap == null)
                {
                    hrTmp = HrTs.Values;
                    durationHr = HrTs.Values.Count;
                }
                else
                {
                    hrTmp = HrTs.Values.Reverse().Skip((int)lap.StartTime).Take((int)lap.Duration);
                    durationHr = (int)lap.Duration;
                }
            }

            // When power produced new seconds, heart rate takes the same count without advancing
            // _countedTime a second time. Only an update with heart rate alone advances it. For
            // example, 60 counted seconds with 65 power and 66 heart-rate values give five
            // heart-rate samples and a counter of 65.
            if (lengthOfData > 0 && hrTmp != null)  //there were some updates (time) for power - so copy entire amount of hr time as well
            {
                hr = new float[lengthOfData];
            }
            else if (hrTmp != null && durationHr > _countedTime)      //=> nova data jsou k dispozici
            {
                hr = new float[durationHr - _countedTime];
                _countedTime += hr.Length;
                lengthOfData = hr.Length;
            }
            
            if (hr != null)
            {
                int i = hr.Length - 1;
                // Uses the same reverse fill as power, but NaN values are kept as they are.
                foreach (var val in hrTmp)
                {
                    hr[i] = val;
                    i--;

                    if (i == -1)
                        break;
                }
            }

            // Zone statistics are always refreshed as non-final. These calls need InitByUser to
            // have run.
            if (pwr != null)
                this._powerZoneStat.Refresh(pwr, false);

            if (hr != null)
                this._hrmZoneStat.Refresh(hr, false);
                     
            if (lengthOfData > 0)
            {
                // Every timeseries, power and heart rate included, adds its newest lengthOfData
                // values to the per-attribute statistics, reversed back into time order.
                foreach (dravivioActivityTimeseries ts in activity.Timeseries)
                {
                    IEnumerable<float> atrVal = null;
                    if (lap == null)
                        atrVal = ts.Values.Take(lengthOfData).Reverse();
                    else
                        atrVal = ts.Values.Reverse().Skip((int)lap.StartTime).Take((int)lap.Duration).Reverse().Take(lengthOfData).Reverse();

                    this._attributesStatistics.Refresh(ts.Attribute, atrVal, final);
                }
            }
        }

        /// <summary>
        /// Resets all accumulated state and reloads zones, FTP and weight from the user. It then
        /// reprocesses the whole activity in one final Refresh, which leaves the object finalized.
        /// </summary>
        public void RecomputeAll(dravivioActivity activity, dravivioUser user)
        {
            this._finalized = false;
            this._countedTime = 0;
            this._powerSum = 0;
            this._attributesStatistics = new dravivioActivityAtributeStatistic();

            this._powerNormalize = null;
            this._powerPeaks.Clear();
            this._powerSurges.Clear();

            this.InitByUser(user);

            this.Refresh(activity, true);
        }

        /// <summary>
        /// Rebuilds both zone statistics from the user's current zone settings, which discards
        /// earlier zone times.
        /// </summary>
        private void InitByUser(dravivioUser user)
        {
            this._powerZoneStat = new dravivioActivityZoneStatistic(user.GetPowerZones());
            this._hrmZoneStat = new dravivioActivityZoneStatistic(user.GetHeartRateZones());

            this.UserFTP = user.FTP;
            this.UserWeight = user.Weight;
        }
        #endregion
    }
}
