/*
 * Device-information item for the device address; it keeps the returned bytes for code to read
 * through BDA and shows nothing itself.
 */
using alroVel.Device.Command;

namespace alroVel.Device.Controller.DeviceInformation
{
    public class dravivioDevInfoBDA : dravivioDeviceInformationItem
    {
        public dravivioDevInfoBDA() : base(dravivioDeviceInformationType.BDA)
        {
        }

        public byte[] BDA
        {
            get
            {
                if (this.cmdResult == null || !this.cmdResult.Success || this.cmdResult.ReturnedValue == null)
                {
                    return null;
                }
                return (byte[])this.cmdResult.ReturnedValue;
            }
        }

        protected override void ResultProcessing(dravivioDeviceCommandResult result)
        {
            if (result == null || !result.Success || result.ReturnedValue == null)
            {
                return;
            }
            // An empty but non-null array is enough to make Accessible true, so RefreshFromDevice
            // will not query again.
            base.displayItems = new dravivioDeviceInformationDisplayItem[0];
        }
    }
}
