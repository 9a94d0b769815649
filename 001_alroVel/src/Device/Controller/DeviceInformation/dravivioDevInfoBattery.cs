/*
 * Device-information item for battery charge, read from the device as a single byte.
 */
using alroVel.Device.Command;
using System;

namespace alroVel.Device.Controller.DeviceInformation
{
    public class dravivioDevInfoBattery : dravivioDeviceInformationItem
    {
        public dravivioDevInfoBattery() : base(dravivioDeviceInformationType.Battery_Status)
        {
        }

        public float BatteryLevel
        {
            get
            {
                if (!base.Accessible)
                {
                    return 0f;
                }
                // Scales the byte to a fraction: 85 gives 0.85; an unsuccessful or missing read
                // gives 0.
                return (byte)base.cmdResult.ReturnedValue / 100f;
            }
        }

        protected override void ResultProcessing(dravivioDeviceCommandResult result)
        {
            if (result == null || !result.Success)
            {
                return;
            }
            // Shows the raw number with a percent sign, e.g. "85 %".
            base.displayItems = new dravivioDeviceInformationDisplayItem[]
            {
                new dravivioDeviceInformationDisplayItem(base.Type, base.cmdResult.ReturnedValue.ToString() + " %")
            };
        }
    }
}
