/*
 * Holds the connection details for a KETTLER device on a COM port: a KettlerType value and a flag
 * exposed as ConnectionNewMethod. ToString gives a display string that combines the type with the
 * inherited port name.
 */
using System;

namespace alroVel.Device.COM.KETTLER
{
    public class dravivioDeviceComInfoKettler : dravivioDeviceComInfo
    {
        private dravivioDeviceComKettlerType _type;
        private bool _connectionNew;

        public bool ConnectionNewMethod
        {
            get { return _connectionNew; }
            set { _connectionNew = value; }
        }

        public dravivioDeviceComKettlerType KettlerType
        {
            get { return _type; }
            set { _type = value; }
        }

        public override String ToString()
        {
            return $"KETTLER {_type.ToString()} [{ComPortName}]";
        }
    }
}
