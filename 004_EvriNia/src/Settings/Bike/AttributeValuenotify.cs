/*
 * Wraps one attribute with a value and raises a Value change notification for bindings only when
 * object.Equals says the new value differs, so assigning the same value twice is silent.
 */
using alroVel;
using System;

namespace EvriNia.Settings.Bike
{
    public class AttributeValueNotify<T> : Caliburn.Micro.PropertyChangedBase
    {
        private T _value;

        public AttributeValueNotify(dravivioAttribute attr)
        { Attribute = attr; }

        public AttributeValueNotify(dravivioAttribute attr, T val)
        { Attribute = attr; Value = val;  }

        public dravivioAttribute Attribute { get; private set; }

        public T Value
        {
            get { return _value; }
            set
            {
                if (object.Equals(_value, value)) { return; }

                _value = value;
                NotifyOfPropertyChange("Value");
            }
        }
    }
}
