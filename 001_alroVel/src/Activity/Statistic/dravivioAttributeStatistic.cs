/*
 * Keeps a running count, sum, minimum and maximum of one attribute's values, skipping NaN, plus an
 * optional stored average. The getters turn unset sentinel values into 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace alroVel.Activity.Statistic
{
    public struct dravivioAttributeStatistic
    {
        float _sum;
        int _count;
        float _max;
        float _min;
        float _avg;

        dravivioAttribute _attribute;

        #region Properties
        [System.Xml.Serialization.XmlIgnore]
        public dravivioAttribute Attribute { get { return _attribute; } set { _attribute = value; } }

        /// <summary>
        /// Written as the numeric enum value. Reading accepts a number or a name, and leaves the
        /// attribute unchanged for empty or unparseable text.
        /// </summary>
        [System.Xml.Serialization.XmlElement("Attribute")]
        public string AttributeXml
        {
            get { return _attribute.ToString("d"); }
            set
            {
                if (string.IsNullOrEmpty(value))
                    return;     // in earlier version there wan't atribute stored for power. We store this as 0 by default :(

                dravivioAttribute enumVal;
                if (Enum.TryParse(value, out enumVal))
                    _attribute = enumVal;
            }
        }

        public float Sum { get { return _sum; } set { _sum = value; } }
        public int Count { get { return _count; } set { _count = value; } }

        public float Max { get { return _max != float.MinValue ? _max : 0; } set { _max = value; } }
        public float Min { get { return _min != float.MaxValue ? _min : 0; } set { _min = value; } }
        public float Avg { get { return _avg; } set { _avg = value; } }

        public float Average
        {
            // A stored Avg takes precedence. Otherwise the result is sum over count, so 600 over 3
            // gives 200, and 0 when there are no values.
            get { return _avg != float.MinValue ? _avg : _count != 0 ? _sum / _count : 0; }
        }
        #endregion Properties

        /// <summary>
        /// Only this constructor sets the sentinels; a default struct starts with zeros in max, min
        /// and avg. Because this is a struct, calling AddValues on a copy taken from a collection
        /// updates only that copy.
        /// </summary>
        public dravivioAttributeStatistic(dravivioAttribute attribute)
        {
            this._attribute = attribute;
            this._max = float.MinValue;
            this._min = float.MaxValue;
            this._avg = float.MinValue;
            this._sum = 0;
            this._count = 0;
        }

        #region Statitics
        /// <summary>
        /// Throws on null. Each non-NaN value adds to the count and sum and widens the minimum and
        /// maximum.
        /// </summary>
        public void AddValues(IEnumerable<float> values)
        {
            if (values == null)
                throw new ArgumentNullException("values");

            foreach (float val in values)
            {
                if (float.IsNaN(val))
                    continue;

                this._count++;
                this._sum += val;

                this._max = Math.Max(this._max, val);
                this._min = Math.Min(this._min, val);
            }
        }
        #endregion
    }
}
