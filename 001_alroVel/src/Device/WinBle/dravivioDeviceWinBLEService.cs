namespace alroVel.Device.WinBle
{
    /// <summary>
    /// V2 ID の WinBLE なデバイスの BLE サービス情報を定義します。
    /// </summary>
    public class dravivioDeviceWinBLEService
    {
        /// <summary>
        /// BLE デバイスのパス。
        /// </summary>
        /// <value>デバイスのパス。</value>
        public string DeviceServicePath { get; set; }

        /// <summary>
        /// BLE サービスの GUID。
        /// </summary>
        /// <value>サービス GUID。</value>
        public string ServiceGUID { get; set; }
    }
}
