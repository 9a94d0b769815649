namespace alroVel.Device.BLE
{
    /// <summary>
    /// Raised when the device asks for a passkey; the handler answers through EnterPairingPasskey.
    /// </summary>
    public delegate void dravivioBlePairingPasskeyRequestAction(dravivioIBleBondableDevice device);
    /// <summary>
    /// success tells whether the bond was made.
    /// </summary>
    public delegate void dravivioBleBondingFinishedAction(dravivioIBleBondableDevice device, bool success);

    /// <summary>
    /// A Bluetooth LE device that bonds with the computer: it asks for the passkey the device shows, and tells when
    /// the bonding is over.
    /// </summary>
    public interface dravivioIBleBondableDevice
    {
        event dravivioBlePairingPasskeyRequestAction PairingPasskeyRequest;
        event dravivioBleBondingFinishedAction BondingFinished;

        bool IsBonded { get; }

        /// <summary>
        /// Answers the passkey request; 0 refuses it.
        /// </summary>
        void EnterPairingPasskey(uint passkey);
    }
}
