using alroVel.Device.BLE;

namespace alroVel.Device.BlueGiga
{
    /// <summary>
    /// A Bluetooth LE device's address (least significant byte first) and address type, as the Bluegiga dongle gives them.
    /// </summary>
    public class dravivioDeviceBlueGigaID : dravivioDeviceID
    {
        public dravivioDeviceBlueGigaID()
        {
        }

        /// <summary>
        /// The base identifier is the address formatted by BleHelper. Setting Address later leaves
        /// that identifier unchanged.
        /// </summary>
        public dravivioDeviceBlueGigaID(byte[] address, byte addressType) : base(BleHelper.BluetoothAddressToString(address))
        {
            Address = address;
            AddressType = addressType;
        }

        public byte[] Address { get; set; }

        public byte AddressType { get; set; }
    }
}
