/*
 * Holds one attribute's samples at a fixed spacing of Interval milliseconds (1000 by default) in a
 * ConcurrentStack, so values can be added from several threads. The newest value sits on top of
 * the stack. Serialization therefore reverses the stack into oldest-first order, and loading
 * pushes that array back, which restores the same order.
 */
using System;
using System.Collections.Concurrent;
using System.Xml.Serialization;
using System.Linq;

namespace alroVel.Activity
{
  public class dravivioActivityTimeseries
  {
    public const int INTERVAL = 1000;

    public dravivioActivityTimeseries()
    {
      _values = new ConcurrentStack< float >();
    }

    public dravivioActivityTimeseries( dravivioAttribute attribute ) : this()
    {
      _attribute = attribute;
    }


    #region Properties

    [XmlIgnore]
    public dravivioAttribute Attribute
    {
      get { return _attribute; }
      set { _attribute = value; }
    }

    /// <summary>
    /// The attribute is serialized as its integer value, because Attribute itself is XmlIgnore.
    /// </summary>
    public int AttributeId
    {
      get { return (int)_attribute; }
      set { _attribute = (dravivioAttribute)value; }
    }

    /// <summary>
    /// XmlSerializer omits Interval from the output when it equals this default.
    /// </summary>
    [System.ComponentModel.DefaultValue(INTERVAL)]
    public int Interval
    {
      get { return _interval; }
      set { _interval = value; }
    }

    [XmlIgnore]
    public TimeSpan Duration
    {
      // n samples span n - 1 intervals. For example, 31 values at 1000 ms give 30 s, and zero or
      // one value gives zero.
      get { return TimeSpan.FromMilliseconds( Math.Max( 0, _values.Count - 1 ) * _interval ); }
    }

    #region Serialize

    [XmlArrayItem( ElementName = "Value" )]// Serializable in reverse order
    public float[] SerializeValues
    {
      // The stack enumerates newest first, so Reverse yields oldest-first order.
      get { return _values.Reverse().ToArray(); }
      set
      {
        _values.Clear();
        AddValueRange( value );
      }
    }

    #endregion

    [XmlIgnore]
    public ConcurrentStack<float> Values
    {
      get { return _values; }
    }

    #endregion

    #region Methods

    public void AddValue( float value )
    {
      _values.Push( value );
    }

    // used by serialization
    public void AddValueRange( float[] values )
    {
      // Null or empty input is skipped. PushRange pushes in array order, so the last element ends
      // up on top as the newest.
      if( values == null || values.Length == 0 )
        return;
      _values.PushRange( values );
    }

    // used on app
    public void AddValueRange( System.Collections.Generic.IEnumerable< float > values )
    {
      // Materialized so the whole batch goes onto the stack in a single PushRange.
      AddValueRange( values.ToArray() );
    }

    #endregion

    #region Members

    private dravivioAttribute _attribute;
    private ConcurrentStack< float > _values;
    private int _interval = INTERVAL;

    #endregion
  }
}
