using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using alroVel.Device.Controller.DeviceInformation;
using Newtonsoft.Json.Linq;

namespace alroVel.Device.BLE.BrinedexUpdateFW
{
    /// <summary>
    /// The Brinedex firmware catalogue at the address the backend's settings give (none: no firmware is found). It is a
    /// JSON list of firmwares: product (the PnP product name), type, version, file (address of a .hex or a DFU .zip)
    /// and changes (version, date, level, warning, description); the catalogue is asked with the product, the user's
    /// e-mail and the application's version.
    /// </summary>
    public static class FWService
    {
        /// <summary>
        /// One client is shared by catalogue queries and firmware downloads.
        /// </summary>
        private static readonly HttpClient httpClient = new HttpClient();

        public enum FirmwareType
        {
            MCU,
            Radio,
            Radio_SoftDevice,
            Radio_BootLoader
        }

        public enum ChangeInfoLevel
        {
            Common,
            Recommended,
            Critical
        }

        /// <summary>
        /// One release in a firmware's change log.
        /// </summary>
        public class ChangeInfo
        {
            public double Version { get; set; }
            public DateTime ReleaseDate { get; set; }
            public ChangeInfoLevel Level { get; set; }
            public string Warning { get; set; }
            public string Description { get; set; }
        }

        /// <summary>
        /// A firmware of the catalogue: its type, version, file and the changes since the device's version.
        /// </summary>
        public class FirmwareVersionInfo
        {
            public FirmwareType FirmwareType { get; set; }
            public string FirmwareTypeName => FirmwareType.ToString();
            public double Version { get; set; }
            public Uri File { get; set; }
            public List<ChangeInfo> Changes { get; set; } = new List<ChangeInfo>();
            /// <summary>
            /// Computed from the current list, so after FindUpdate trims Changes only the changes
            /// newer than the device count.
            /// </summary>
            public bool Required => Changes.Any(c => c.Level == ChangeInfoLevel.Critical);
        }

        /// <summary>
        /// The newest firmware of the product newer than the device's version of its type, null if there is none.
        /// </summary>
        public static async Task<FirmwareVersionInfo> FindUpdate(Uri catalogue, string email, string appVersion,
            dravivioDevInfoItemPnP.BrinedexProductType product, double mcuVersion, double radioVersion)
        {
            // Without a catalogue address no request is made and no update is reported.
            if (catalogue == null)
                return null;

            // Null e-mail or app version is sent as an empty value. The product goes by its enum
            // name, the same text the "product" filter matches.
            var query = $"?product={product}&email={Uri.EscapeDataString(email ?? "")}&app={Uri.EscapeDataString(appVersion ?? "")}";
            var list = JArray.Parse(await httpClient.GetStringAsync(new Uri(catalogue, query)));
            // MCU firmwares compare with the MCU version; every other type (Radio, SoftDevice,
            // BootLoader) compares with the radio version.
            Func<FirmwareVersionInfo, double> current = f => f.FirmwareType == FirmwareType.MCU ? mcuVersion : radioVersion;
            // Only this product's entries are parsed. Parse throws on an entry without a valid
            // type, version or file, which fails the whole lookup. On equal versions the earlier
            // catalogue entry wins.
            var update = list.OfType<JObject>()
                .Where(f => (string)f["product"] == product.ToString())
                .Select(Parse)
                .Where(f => f.Version > current(f))
                .OrderByDescending(f => f.Version)
                .FirstOrDefault();
            // Drops changes the device already has. With device 1.2 and changes 1.1, 1.3 and 1.5,
            // only 1.3 and 1.5 stay.
            update?.Changes.RemoveAll(c => c.Version <= current(update));
            return update;
        }

        public static Task<byte[]> Download(FirmwareVersionInfo firmware)
        {
            return httpClient.GetByteArrayAsync(firmware.File);
        }

        private static FirmwareVersionInfo Parse(JObject json)
        {
            // A missing change list gives an empty list and a missing level counts as Common.
            // Dates are read with the invariant culture, so the device locale does not matter.
            return new FirmwareVersionInfo
            {
                FirmwareType = (FirmwareType)Enum.Parse(typeof(FirmwareType), (string)json["type"]),
                Version = (double)json["version"],
                File = new Uri((string)json["file"]),
                Changes = (json["changes"] as JArray ?? new JArray()).OfType<JObject>().Select(c => new ChangeInfo
                {
                    Version = (double)c["version"],
                    ReleaseDate = DateTime.Parse((string)c["date"], CultureInfo.InvariantCulture),
                    Level = (ChangeInfoLevel)Enum.Parse(typeof(ChangeInfoLevel), (string)c["level"] ?? "Common"),
                    Warning = (string)c["warning"],
                    Description = (string)c["description"]
                }).ToList()
            };
        }
    }
}
