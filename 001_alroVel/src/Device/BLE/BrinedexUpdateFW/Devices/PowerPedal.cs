/*
 * Specializes the updater for PowerTap P1 pedals: it names the product and programs MCU firmware
 * with the STMicro protocol on the boot device instead of the base MSP430 one.
 */
using alroVel.Device.BLE.BrinedexUpdateFW.Protocol;

namespace alroVel.Device.BLE.BrinedexUpdateFW.Devices
{
    /// <summary>
    /// PowerTap P1 / DualSide dual side power meter pedals
    /// </summary>
    public class PowerPedal : BrinedexDevice
    {

        public PowerPedal(BleDeviceBase bleDevice) : base(bleDevice)
        {
            this.ProductName = "PowerTap P1";
        }

        protected override FirmwareProtocolBase createDeviceProgrammerWithFirmwareImage(alroVel.Device.BLE.BrinedexUpdateFW.IntelHex.IntelHexData firmwareImage)
        {
            return new alroVel.Device.BLE.BrinedexUpdateFW.Protocol.STMicro(bleBootDevice, firmwareImage);
        }
    }
}
