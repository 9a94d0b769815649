using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;
using alroVel.Device.BLE;
using alroVel.ComponentModel;

namespace alroVel.Device.WinBle
{
    /// <summary>
    /// A information for WindowsBLE device.
    /// </summary>
    [OldCode("5.3.2")]
    public class dravivioDeviceWinBleInfo : dravivioDeviceInfo
    {
        /// <summary>
        /// Gets the kind of device connection interface.
        /// </summary>
        [XmlIgnore()]
        public override dravivioDeviceConnectionInterface ConnectionInterface
        {
            get { return dravivioDeviceConnectionInterface.WinBLE; }
        }

        /// <summary>
        /// Gets the device supported services.
        /// </summary>
        /// <value>The device supported services.</value>
        public IEnumerable<Guid> Services
        {
            // Parsed lazily on each enumeration, so a malformed ServiceGUID throws FormatException
            // when the sequence is read, not when the service is added.
            get { return this.SupportedServices.Select(a => Guid.Parse(a.ServiceGUID)); }
        }

        /// <summary>
        /// デバイス名を取得または設定します。
        /// </summary>
        /// <value>デバイス名。</value>
        public string DeviceName
        {
            get;
            set;
        }

        /// <summary>
        /// Bluetooth アドレスを取得します。
        /// </summary>
        /// <returns>
        /// Bluetooth アドレス。既定値は <c>null</c> です。
        /// </returns>
        public string GetBluetoothAddress()
        {
            string idStr = this.DeviceID.IDValue;
            // Only IDs longer than 12 characters yield an address, and only their last 12
            // characters are passed on. An ID of exactly 12 or fewer characters returns null.
            if (idStr.Length > 12)
            {
                return BleHelper.BluetoothAddressToString(idStr.Substring(idStr.Length - 12));
            }

            return null;
        }

        /// <summary>
        /// 機器がサポートするサービス一覧を取得します。
        /// </summary>
        /// <value>サービス一覧。</value>
        [XmlArray()]
        public List<dravivioDeviceWinBLEService> SupportedServices { get; } = new List<dravivioDeviceWinBLEService>();
    }
}
