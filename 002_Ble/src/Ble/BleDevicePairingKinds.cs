using System;

namespace Sydenor.Ble
{
    /// <summary>
    /// What a pairing asks of the user; the values are those of Windows' DevicePairingKinds.
    /// </summary>
    [Flags]
    public enum BleDevicePairingKinds : uint
    {
        None = 0,
        ConfirmOnly = 1,
        DisplayPin = 2,
        ProvidePin = 4,
        ConfirmPinMatch = 8
    }
}
