/*
 * Device-information item that reads a one-byte sensor location code and turns it into display
 * text. The enum lists the same seventeen places in the same order as the codes 0 to 16 that
 * GetLocationText maps.
 */
using alroVel.Device.Command;
using System;

namespace alroVel.Device.Controller.DeviceInformation
{
    public class dravivioDevInfoSensorLocation : dravivioDeviceInformationItem
    {
        /// <summary>
        /// Enum names follow the code values: Other is 0 and ChainRing is 16.
        /// </summary>
        public enum SensorLocationType
        {
            Other,
            TopOfShoe,
            InShoe,
            Hip,
            FrontWheel,
            LeftCrank,
            RightCrank,
            LeftPedal,
            RightPedal,
            FrontHub,
            RearDropout,
            Chainstay,
            RearWheel,
            RearHub,
            Chest,
            Spider,
            ChainRing
        }

        public byte SensorLocation
        {
            get
            {
                if (!base.Accessible)
                {
                    // byte.MaxValue stands for no reading; GetLocationText turns it into
                    // "Unknown".
                    return byte.MaxValue;
                }
                return (byte)this.cmdResult.ReturnedValue;
            }
        }

        /// <summary>
        /// Codes 0 to 16 map to a fixed name, e.g. 5 gives "Left Crank" and 16 gives "Chain Ring";
        /// anything else gives "Unknown". The method does not depend on instance state.
        /// </summary>
        public string GetLocationText(byte sensorLocation)
        {
            switch (sensorLocation)
            {
                case 0:
                    return "Other";
                case 1:
                    return "Top of shoe";
                case 2:
                    return "In shoe";
                case 3:
                    return "Hip";
                case 4:
                    return "Front Wheel";
                case 5:
                    return "Left Crank";
                case 6:
                    return "Right Crank";
                case 7:
                    return "Left Pedal";
                case 8:
                    return "Right Pedal";
                case 9:
                    return "Front Hub";
                case 10:
                    return "Rear Dropout";
                case 11:
                    return "Chainstay";
                case 12:
                    return "Rear Wheel";
                case 13:
                    return "Rear Hub";
                case 14:
                    return "Chest";
                case 15:
                    return "Spider";
                case 16:
                    return "Chain Ring";
                default:
                    return "Unknown";
            }
        }

        public dravivioDevInfoSensorLocation() : base(dravivioDeviceInformationType.Sensor_Location)
        {
        }

        protected override void ResultProcessing(dravivioDeviceCommandResult result)
        {
            if (result == null || !result.Success || result.ReturnedValue == null)
            {
                return;
            }
            // Reads cmdResult, which RefreshFromDevice sets to the same object as result before
            // calling this; a ReturnedValue that is not a boxed byte throws on the cast.
            this.displayItems = new dravivioDeviceInformationDisplayItem[]
            {
                new dravivioDeviceInformationDisplayItem(base.Type, this.GetLocationText((byte)this.cmdResult.ReturnedValue))
            };
        }
    }
}
