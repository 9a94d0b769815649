/*
 * Turns old-style WinBLE device records into WinBleDeviceInfo objects whose IDs combine this PC's
 * Bluetooth radio address with the device's own address. The constructor looks up the radio once
 * through a WMI query and caches its colon-formatted address, so CanConvert and every Convert call
 * depend on that lookup. Convert builds the new ID through ConvertId, then copies the name, the
 * parsed service GUIDs and the attributes.
 */
using System;
using System.Linq;
using System.Reflection;
using log4net;
using alroVel.Device.BLE;
using alroVel.ComponentModel;
using System.Collections.Generic;

namespace alroVel.Device.WinBle
{
    /// <summary>
    /// dravivioDeviceWinBleInfo を WinBleDeviceInfo に変換します。
    /// </summary>
    [OldCode("5.3.2")]
    public class dravivioDeviceWinBleInfoConvertor
    {
        /// <summary>
        /// 現在の PC にある Bluetooth 4 の物理アドレスを照会して、インスタンスを初期化します。
        /// </summary>
        public dravivioDeviceWinBleInfoConvertor()
        {
            // Runs once per instance; if no radio is found the cached address stays null and every
            // conversion returns null.
            radioAddress = FormatAddress(GetRadioAddress());
        }

        /// <summary>
        /// 旧デバイス ID の変換が可能かどうかを取得します。
        /// </summary>
        /// <value>可能な場合は <c>true</c>、それ以外は <c>false</c>。</value>
        public bool CanConvert
        {
            get { return this.radioAddress != null; }
        }

        /// <summary>
        /// 指定された旧デバイス ID 情報を変換します。
        /// </summary>
        /// <returns>変換成功で <see cref="WinBleDeviceInfo"/>、それ以外は <c>null</c>。</returns>
        /// <param name="oldInfo">旧デバイス ID 情報。</param>
        public WinBleDeviceInfo Convert(dravivioDeviceWinBleInfo oldInfo)
        {
            if (oldInfo == null)
            {
                return null;
            }

            // GetBluetoothAddress gives null when the stored ID has 12 characters or fewer, which
            // ends the conversion here.
            string newId = ConvertId(oldInfo.GetBluetoothAddress());
            if (string.IsNullOrEmpty(newId))
            {
                return null;
            }

            var newInfo = new WinBleDeviceInfo(newId)
            {
                DeviceName = oldInfo.DeviceName,
                Services = oldInfo.Services.ToList(),
            };
            newInfo.SupportedAttributes.AddRange(oldInfo.SupportedAttributes);
            return newInfo;
        }

        private string ConvertId(string oldAddress)
        {
            if (this.radioAddress == null || oldAddress == null)
            {
                return null;
            }

            oldAddress = oldAddress.ToLowerInvariant();
            // For example, radio "00:1a:7d:da:71:13" and device "aa:bb" give
            // "BluetoothLE#BluetoothLE00:1a:7d:da:71:13-aa:bb".
            return string.Format("BluetoothLE#BluetoothLE{0}-{1}", this.radioAddress, oldAddress);
        }

        private static string GetRadioAddress()
        {
            System.Management.ManagementBaseObject info;
            using (var mos = new ManagementObjectDisposer())
            {
                var query = "SELECT DeviceId FROM Win32_PnPEntity WHERE DeviceID like 'SWD\\\\RADIO\\\\BLUETOOTH_%'";
                // Only the first matching radio is used when several are present.
                info = mos.Search(query).FirstOrDefault();
            }

            if (info == null)
            {
                return null;
            }

            try
            {
                var deviceId = info["DeviceId"] as string;
                // Index 20 skips the SWD\RADIO\BLUETOOTH_ prefix the query matched; a missing or
                // shorter ID throws, is logged below, and yields null.
                return deviceId.Substring(20);
            }
            catch (Exception ex)
            {
                log.Error("GetRadioAddress failed.", ex);
            }

            return null;
        }

        private static string FormatAddress(string address)
        {
            if (string.IsNullOrEmpty(address))
            {
                return null;
            }

            // Splits into lowercase two-character groups, so "001A7DDA7113" becomes
            // "00:1a:7d:da:71:13"; an odd final character is dropped.
            return string.Join(":", Enumerable.Range(0, address.Length / 2).Select(i => address.Substring(i * 2, 2).ToLowerInvariant()));
        }

        private static ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());
        private string radioAddress;
    }
}
