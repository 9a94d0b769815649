/*
 * Holds a generic key/value pair whose value raises change notification, and a message type with
 * no data.
 */
using alroVel;
using alroVel.Device;
using alroVel.User;
using System;
using EvriNia.Controls;
using Caliburn.Micro;

namespace EvriNia.Settings.Bike
{
    public class KeyValueNotify<T> : PropertyChangedBase
    {
        public KeyValueNotify(object attr)
        {
            Key = attr;
        }

        public KeyValueNotify(object attr, T val)
        {
            Key = attr;
            Value = val;
        }

        public virtual object Key
        {
            get;
            private set;
        }

        private T _value;
        public T Value
        {
            get { return _value; }
            set
            {
                // Object.Equals compares by value and handles null, so assigning an equal value,
                // or null over null, raises no notification.
                if (Object.Equals(_value, value))
                    return;
                _value = value;
                NotifyOfPropertyChange("Value");
            }
        }
    }

    public class BikeDevicesChangedMessage
    {
        public BikeDevicesChangedMessage()
        {
        }
    }
}
