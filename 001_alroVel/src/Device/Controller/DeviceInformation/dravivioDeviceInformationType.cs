/*
 * Names the identity and status fields a device can report, including the Plug and Play ID and its
 * separate product, vendor and version parts.
 */
namespace alroVel.Device.Controller.DeviceInformation
{
    public enum dravivioDeviceInformationType
    {
        Battery_Status,
        Manufacturer_Name,
        Firmware_Revision,
        Software_Revision,
        Hardware_Revision,
        PnP_ID,
        PnP_ProductID,
        PnP_VendorID,
        PnP_ProductVersion,
        BDA,
        Serial_Number,
        Model_Number,
        Sensor_Location
    }
}
