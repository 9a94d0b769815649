/*
 * Message pairing a bondable BLE device with its device manager, for passkey requests raised
 * during BLE pairing.
 */
namespace alroVel.Device.BLE
{
    public class dravivioBlePairingPasskeyRequestMessage
    {
        public dravivioDeviceManager Manager { get; private set; }

        public dravivioIBleBondableDevice Device { get; private set; }

        public dravivioBlePairingPasskeyRequestMessage(dravivioIBleBondableDevice device, dravivioDeviceManager manager)
        {
            Device = device;
            Manager = manager;
        }
    }
}
