/*
 * Pairs an information type with its display label and value text.
 */
using System;

namespace alroVel.Device.Controller.DeviceInformation
{
    public class dravivioDeviceInformationDisplayItem
    {
        public dravivioDeviceInformationType Type { get; private set; }

        public string UserReadableType { get; set; }

        public string UserReadableValue { get; private set; }

        public dravivioDeviceInformationDisplayItem(dravivioDeviceInformationType type, string value)
        {
            this.Type = type;
            // The label comes from the enum name with underscores turned into spaces, e.g.
            // Battery_Status shows as "Battery Status"; callers may overwrite it later.
            this.UserReadableType = this.Type.ToString().Replace("_", " ");
            this.UserReadableValue = value;
        }
    }
}
