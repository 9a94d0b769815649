/*
 * Keeps one statistic per attribute in a dictionary and guards access with a lock on that
 * dictionary. A lookup of an unknown attribute returns a new, empty statistic without storing it.
 * Refresh is the path that stores one: it feeds new values into the statistic and writes it back,
 * so a later lookup finds it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using alroVel.Training;

namespace alroVel.Activity.Statistic
{
  public class dravivioActivityAtributeStatistic : dravivioActivityStatisticItem
  {
    /// <summary>
    /// Keyed by attribute. The Attributes setter and Refresh overwrite an existing key, while Add
    /// throws when the key is already present.
    /// </summary>
    private readonly Dictionary<dravivioAttribute, dravivioAttributeStatistic> _attributes;

    public dravivioAttributeStatistic[] Attributes
    {
      get
      {
        lock (_attributes)
        {
          return _attributes.Values.ToArray();
        }
      }
      set
      {
        lock (_attributes)
        {
          // Cleared first so attributes missing from the new array do not survive. A later array
          // entry with the same attribute replaces an earlier one.
          _attributes.Clear();
          foreach (var statistic in value)
          {
            _attributes[statistic.Attribute] = statistic;
          }
        }
      }
    }

    public dravivioActivityAtributeStatistic()
    {
      _attributes = new Dictionary<dravivioAttribute, dravivioAttributeStatistic>();
    }

    public bool TryGetStatisticForAttribute(dravivioAttribute attribute, out dravivioAttributeStatistic stat)
    {
      lock (_attributes)
      {
        if (_attributes.TryGetValue(attribute, out stat))
          return true;

        // The new statistic is not stored here, so callers that only read leave the dictionary
        // unchanged.
        stat = new dravivioAttributeStatistic(attribute);
        return false;
      }
    }

    public void Add(dravivioAttribute attribute, dravivioAttributeStatistic statistic)
    {
      // Dictionary.Add throws ArgumentException if the attribute is already present.
      _attributes.Add(attribute, statistic);
    }

    public dravivioAttributeStatistic GetStatisticForAttribute(dravivioAttribute attribute)
    {
      dravivioAttributeStatistic stat;
      TryGetStatisticForAttribute(attribute, out stat);
      return stat;
    }

    public void Refresh(dravivioAttribute attribute, IEnumerable<float> newData, bool final)
    {
      lock (_attributes)
      {
        dravivioAttributeStatistic stat;
        // C# locks are re-entrant for the same thread, so the nested lock inside
        // TryGetStatisticForAttribute does not block here.
        TryGetStatisticForAttribute(attribute, out stat);

        stat.AddValues(newData);

        // Writing back is what stores a statistic that TryGetStatisticForAttribute has just
        // created.
        _attributes[attribute] = stat;
      }
    }
  }
}
