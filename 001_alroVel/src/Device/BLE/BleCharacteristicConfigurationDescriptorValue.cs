namespace alroVel.Device.BLE
{
    /// <summary>
    /// How a characteristic's changes are subscribed: its Client Characteristic Configuration descriptor value
    /// (NotifyOrIndicate: by notification where the characteristic supports it, else by indication).
    /// </summary>
    public enum BleCharacteristicConfigurationDescriptorValue
    {
        None = 0,
        Notify = 1,
        Indicate = 2,
        /// <summary>
        /// Value 3 is Notify (1) and Indicate (2) together.
        /// </summary>
        NotifyOrIndicate = 3
    }
}
