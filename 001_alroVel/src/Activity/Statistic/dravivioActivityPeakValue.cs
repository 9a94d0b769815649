/*
 * Finds the highest average of a series over any run of Interval seconds, treating each sample as
 * one second and each NaN as 0. A list holds the current run alongside a running sum. Once the
 * list is full, each new sample shifts the run by one and the largest sum is kept. Refresh can be
 * called repeatedly as data arrives.
 */
using alroVel.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace alroVel.Activity.Statistic
{
  public class dravivioActivityPeakValue : dravivioActivityStatisticItem
  {
    private List<float> _countedItems = new List<float>();
    private dravivioAttribute _attribute;
    private TimeSpan _interval;
    double _avgSum;
    double _maxAvgSum;
    private double _peakValue;

    public dravivioActivityPeakValue()
    {
    }

    public dravivioActivityPeakValue(dravivioAttribute attribute, IEnumerable<float> timeSeries, TimeSpan interval)
    {
      _attribute = attribute;
      _interval = interval;
      Refresh(timeSeries.ToArray(), false);
    }

    public double PeakValue
    {
      get
      {
        return _peakValue;
      }
      set
      {
        _peakValue = value;
      }
    }

    public TimeSpan Interval
    {
      get
      {
        return _interval;
      }
      set
      {
        _interval = value;
      }
    }

    public dravivioAttribute Attribute
    {
      get
      {
        return _attribute;
      }
      set 
      {
        _attribute = value;
      }
    }

    public override void Refresh(float[] newData, bool final)
    {
      for(int i = 0; i < newData.Length; i++)
      {
        // Once the run holds Interval.TotalSeconds samples, each new value is added and the oldest
        // dropped, so the run length stays fixed.
        if(_countedItems.Count >= _interval.TotalSeconds)
        {
          _avgSum += float.IsNaN(newData[i]) ? 0 : newData[i];
          _avgSum -= _countedItems[0];
          _countedItems.RemoveAt(0);
          _countedItems.Add(float.IsNaN(newData[i]) ? 0 : newData[i]);
          _maxAvgSum = Math.Max(_maxAvgSum, _avgSum);
        }
        else
        {
          _avgSum += float.IsNaN(newData[i]) ? 0 : newData[i];
          _countedItems.Add(float.IsNaN(newData[i]) ? 0 : newData[i]);
          // While the list is filling, the whole list is the only run so far, so its sum is the
          // maximum.
          _maxAvgSum = _avgSum;
        }
      }
      // A series shorter than the interval leaves PeakValue unchanged.
      if (_countedItems.Count < Interval.TotalSeconds)
        return;

      // Example with a 3 s interval and samples 1, 5, 2, 4: the runs sum to 8 and then 8 + 4 - 1 =
      // 11, so PeakValue is 11 / 3.
      _peakValue = _maxAvgSum / _countedItems.Count;
    }
  }
}
