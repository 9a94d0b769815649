/*
 * Computes a windowed fourth-power mean of a float series and tracks how often samples are zero or
 * negative. Refresh may be called repeatedly with new chunks, and the window, sum and counters
 * carry over between calls.
 */
using alroVel.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace alroVel.Activity.Statistic
{
  public class dravivioActivityNormalizeValue : dravivioActivityStatisticItem
  {
    /// <summary>
    /// Holds the most recent samples, oldest first, and is never longer than _normalizeWindow.
    /// </summary>
    private List<float> _lastValues = new List<float>();
    private int _normalizeWindow;
    private dravivioAttribute _attribute;
    private double _sum;
    private int zeroTime;
    private int _countedValues;
    private double _normalizedValue;
    private float _zeroPerc;

    public dravivioActivityNormalizeValue()
    {

    }

    public dravivioActivityNormalizeValue(dravivioAttribute atribute, IEnumerable<float> timeSerie, int normalizeWindow = 30)
    {
      _normalizeWindow = normalizeWindow;
      _attribute = atribute;
      Refresh(timeSerie.ToArray(), false);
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

    public TimeSpan ZeroValueTime
    {
      get
      {
        return TimeSpan.FromSeconds(zeroTime);
      }
      set
      {
        zeroTime = (int)value.TotalSeconds;
      }
    }

    public float ZeroValueTimePercent
    {
      get
      {
        return _zeroPerc;
      }
      set
      {
        _zeroPerc = value;
      }
    }

    public double NormalizedValue
    {
      get
      {
        return _normalizedValue;
      }
      set
      {
        _normalizedValue = value;
      }
    }

    public override void Refresh( float[] newData, bool final )
    {
      for(int i = 0; i < newData.Length; i++)
      {
        // NaN enters the window as 0, but the zero check below does not count it, since NaN <= 0
        // is false.
        if (float.IsNaN(newData[i]))
          _lastValues.Add(0);
        else
          _lastValues.Add(newData[i]);

        if (_lastValues.Count > _normalizeWindow)
          _lastValues.RemoveAt(0);

        if (_lastValues.Count == _normalizeWindow)
        {
          double avgSum = _lastValues.Sum();
          // Adds the fourth power of the window mean; for window 2 and samples 1, 3, 5 this adds
          // 16, then 256.
          _sum += Math.Pow(Math.Abs(avgSum / _normalizeWindow), 4);
        }
        if(newData[i] <= 0)
        {
          zeroTime++;
        }
        // Divides by _countedValues + 1 because the current sample is only counted on the next
        // line.
        _zeroPerc = ((float)zeroTime / (float)(_countedValues + 1)) * 100;
        _countedValues++;
      }

      // Until a full window exists, _normalizedValue keeps its previous value.
      if (_countedValues < _normalizeWindow)
        return;

      // Averages over the number of full windows; in the example 272 / 2 = 136, whose fourth root
      // is about 3.41.
      _normalizedValue = Math.Pow(_sum / (_countedValues - _normalizeWindow + 1), 0.25);
    }
  }
}
