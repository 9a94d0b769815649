/*
 * Reports whether the OS build is recent enough for BLE and what state the default Bluetooth
 * adapter's radio is in.
 */
using System;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;

namespace Sydenor.Ble
{
    public class BleChecker
    {
        public static bool IsBleSupported()
        {
            // Versions at or above build 15063 count as supported.
            var minVer = new OSVersion(10, 0, 15063, 0);
            return OSVersion.Current().CompareTo(minVer) >= 0;
        }

        public async static Task<BleState> GetBleState()
        {
            var adapter = await BluetoothAdapter.GetDefaultAsync();
            if (adapter == null)
            {
                return BleState.NotPresent;
            }
            // An adapter that cannot act as central is reported the same as no adapter.
            if (!adapter.IsCentralRoleSupported)
            {
                return BleState.NotPresent;
            }
            var radio = await adapter.GetRadioAsync();
            // A null radio falls through to Off.
            return radio?.State == Windows.Devices.Radios.RadioState.On ? BleState.On : BleState.Off;
        }
    }
}
