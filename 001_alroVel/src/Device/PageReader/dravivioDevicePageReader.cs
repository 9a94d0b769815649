namespace alroVel.Device.PageReader
{
    /// <summary>
    /// Decodes the data pages a device sends into attribute values.
    /// </summary>
    public abstract class dravivioDevicePageReader
    {
        /// <summary>
        /// The values in the page (none when the page holds no new value).
        /// </summary>
        public abstract dravivioAttributeValue[] ReceiveData(byte[] data);

        public virtual void ApplyEnnvironmentSettings(dravivioIDeviceEnvironment settings)
        {
        }
    }
}
