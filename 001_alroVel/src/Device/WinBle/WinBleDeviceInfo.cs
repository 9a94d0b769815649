/*
 * Describes one Windows BLE device for the trainer layer: its ID, name, advertised service GUIDs
 * and a device-type hint. The hint decides whether the device supports resistance control and
 * which trainer classes it can stand for. The static GetDeviceTypeHint derives a hint from the
 * service list, and GetDeviceTypeFromPnPId derives one from a 7-byte PnP ID. MatchTrainerType then
 * compares that hint, and for general devices also the services, against a requested trainer type.
 * DeviceTypeHint and Services must be set before the matching members are used, because both are
 * read directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using System.Collections;
using System.Xml.Serialization;

using log4net;

using alroVel.Device.Trainer;
using alroVel.Device.BLE;

namespace alroVel.Device.WinBle
{
	public class WinBleDeviceInfo : dravivioDeviceInfo, dravivioIBLEInfo
	{
		/// <summary>
		/// XmlSerializer needs this parameterless constructor to rebuild instances; it then fills
		/// in the properties, so the ID and the other values are not set here.
		/// </summary>
		public WinBleDeviceInfo()
		{
		}

		public WinBleDeviceInfo(string id)
		{
			DeviceID = new dravivioDeviceID(id);
		}

		/// <summary>
		/// The value is computed from the type, so it is kept out of the XML.
		/// </summary>
		[XmlIgnore]
		public override dravivioDeviceConnectionInterface ConnectionInterface => dravivioDeviceConnectionInterface.WinBLE;


		[XmlIgnore]
		public bool SupportResistanceControl
		{
			get
			{
				// Only General and OSyncRemoteControl report false; any hint not listed here falls
				// through to true.
				switch (DeviceTypeHint)
				{
					case WinBleDeviceType.General:
					case WinBleDeviceType.OSyncRemoteControl:
						return false;
				}

				return true;
			}
		}

		public string DeviceName
		{
			get; set;
		}

	
		/// <summary>
		/// Services is exposed twice: as a serializable List for XML and as an IEnumerable through
		/// the explicit interface member.
		/// </summary>
		IEnumerable<Guid> dravivioIBLEInfo.Services => Services;

		[XmlArray]
		public List<Guid> Services
		{
			get; set;
		}

		public WinBleDeviceType DeviceTypeHint
		{
			get; set;
		}

		/// <summary>
		/// Returns null when DeviceName was never set.
		/// </summary>
		public override String ToString()
		{
			return DeviceName;
		}

		public override string GetActivityStatisticID()
		{
			var id = DeviceID.IDValue;
			// Long IDs are cut to their final 17 characters and uppercased; a 40-character ID, for
			// example, gives Substring(23). IDs of 17 characters or fewer use the base result.
			if (id.Length > 17)
				return id.Substring(id.Length - 17).ToUpperInvariant();

			return base.GetActivityStatisticID();
		}

		public bool MatchTrainerType(dravivioTrainerType trainerType)
		{
			dravivioTrainerTypeClass deviceClass = trainerType.TrainerClass;

			// A trainer class that does not list WinBLE among its interfaces never matches,
			// whatever the hint.
			if (trainerType.TrainerClass.Interfaces.Contains(dravivioDeviceConnectionInterface.WinBLE))
			{

				switch (DeviceTypeHint)
				{
					case WinBleDeviceType.General:
					case WinBleDeviceType.OSyncRemoteControl:
						// General and remote-control devices match only the two generic classes,
						// and only by service: CLASSIC_GENERAL accepts power or combo, while
						// POWERMETER_GENERAL accepts only power. A device advertising just
						// GUID_COMBO therefore matches CLASSIC_GENERAL but not POWERMETER_GENERAL.
						if (deviceClass.Equals(dravivioTrainerTypeClass.CLASSIC_GENERAL))
						{
							if (Services.Contains(BleApi.GUID_POWER) || Services.Contains(BleApi.GUID_COMBO))
								return true;
						}

						if (deviceClass.Equals(dravivioTrainerTypeClass.POWERMETER_GENERAL))
						{
							if (Services.Contains(BleApi.GUID_POWER))
								return true;
						}

						return false;
					case WinBleDeviceType.TalroDorMagnusOrHammer:
						// Use MAGNUS driver for HAMMER
						return deviceClass.Equals(dravivioTrainerTypeClass.TALRODOR_HAMMERMAGNUS);
					case WinBleDeviceType.TalroDorPowerBeam:
						return deviceClass.Equals(dravivioTrainerTypeClass.TALRODOR_POWERBEAM);
					case WinBleDeviceType.TalroDorPhantom5:
						return deviceClass.Equals(dravivioTrainerTypeClass.TALRODOR_PHANTOM5);
					case WinBleDeviceType.Bkool:
						return deviceClass.Equals(dravivioTrainerTypeClass.BKOOL_SMART);
					case WinBleDeviceType.EliteTrainer:
						return deviceClass.Equals(dravivioTrainerTypeClass.ELITE_SMART1) || deviceClass.Equals(dravivioTrainerTypeClass.ELITE_POWER1);
					// An FTMS hint also matches the Elite and Kinetic classes, and the Kinetic
					// hints below also match FTMS_SMART; CreateDevice relies on this pairing when
					// it picks an FTMS controller.
					case WinBleDeviceType.FTMS:                        
						return 
							deviceClass.Equals(dravivioTrainerTypeClass.FTMS_SMART) || 
							deviceClass.Equals(dravivioTrainerTypeClass.ELITE_SMART1) ||
							deviceClass.Equals(dravivioTrainerTypeClass.ELITE_POWER1) ||
							deviceClass.Equals(dravivioTrainerTypeClass.KINETIC_INRIDE) ||
							deviceClass.Equals(dravivioTrainerTypeClass.KINETIC_SMART);
					case WinBleDeviceType.JetBlack:
						return deviceClass.Equals(dravivioTrainerTypeClass.JETBLACK_SMART);
					case WinBleDeviceType.KineticInRide:
						return deviceClass.Equals(dravivioTrainerTypeClass.KINETIC_INRIDE) || deviceClass.Equals(dravivioTrainerTypeClass.FTMS_SMART);
					case WinBleDeviceType.KineticSmart:
						return deviceClass.Equals(dravivioTrainerTypeClass.KINETIC_SMART) || deviceClass.Equals(dravivioTrainerTypeClass.FTMS_SMART);
					case WinBleDeviceType.SRMTrainer:
						return deviceClass.Equals(dravivioTrainerTypeClass.SRM_TRAINER);
					case WinBleDeviceType.TacxTrainer:
						return deviceClass.Equals(dravivioTrainerTypeClass.TACX_SMART1);
					case WinBleDeviceType.WahooKickr:
						return deviceClass.Equals(dravivioTrainerTypeClass.WAHOO_SMART1);
					case WinBleDeviceType.Kettler:
						return deviceClass.Equals(dravivioTrainerTypeClass.KETTLER_BLE);
				}
			}

			// Hints without a case above, and trainer classes without WinBLE, end here.
			return false;
		}

		public static WinBleDeviceType GetDeviceTypeHint(string deviceName, List<Guid> services)
		{
			// A null name becomes empty so the Contains check below cannot throw; services itself
			// must be non-null.
			deviceName = deviceName ?? "";
			// The checks run in this order and the first service found decides, so a device with
			// both GUID_KICKER and GUID_FTMS is never classed as FTMS. When GUID_KICKER is present
			// but the inner test fails, as for {KICKER, POWER, HEARTRATE}, the other branches are
			// skipped and the result is General.
			if (services.Contains(BleApi.GUID_KICKER))
			{
				if (services.Contains(BleApi.GUID_POWER) &&
					!services.Contains(BleApi.GUID_HEARTRATE) &&
					!deviceName.ToLowerInvariant().Contains("stages"))
					return WinBleDeviceType.WahooKickr; // wahoo kickr maybe but not HR monitors or Talrodor h3
			}
			else if (services.Contains(BleApi.GUID_TACX_FEC))
			{
				return WinBleDeviceType.TacxTrainer; // tacx FE-C maybe but not HR monitors
			}
			else if (services.Contains(BleApi.GUID_SRM_TRAINER))
			{
				return WinBleDeviceType.SRMTrainer;
			}
			else if (services.Contains(BleApi.GUID_KINETIC_IN_RIDE_POWERSERVICE))
			{
				return WinBleDeviceType.KineticInRide;
			}
			else if (services.Contains(BleApi.GUID_KINETIC_SMART_POWERSERVICE))
			{
				return WinBleDeviceType.KineticSmart;
			}
			else if (services.Contains(BleApi.GUID_BKOOL_SERVICE))
			{
				return WinBleDeviceType.Bkool;
			}
			else if (services.Contains(BleApi.GUID_JETBLACK_SERVICE))
			{
				return WinBleDeviceType.JetBlack;
			}
			else if (services.Contains(BleApi.GUID_FTMS))
			{
				return WinBleDeviceType.FTMS;
			}
			else if (services.Contains(BleApi.GUID_ELITE_TRAINER))
			{
				return WinBleDeviceType.EliteTrainer;
			}
			else if (services.Contains(BleApi.GUID_KETTLER_Service))
			{
				return WinBleDeviceType.Kettler;
			}
			return WinBleDeviceType.General;
		}

		public static WinBleDeviceType GetDeviceTypeFromPnPId(byte[] pnpId)
		{
			// Only a 7-byte PnP ID is parsed, and the product type is the 16-bit value read from
			// bytes 3 and 4. Any other length, or a product type not listed below, gives General.
			if (pnpId.Length == 7)
			{
				var productType = (Controller.DeviceInformation.dravivioDevInfoItemPnP.BrinedexProductType)BitConverterHelper.ToUInt16(pnpId, 3);
				switch (productType)
				{
					case Controller.DeviceInformation.dravivioDevInfoItemPnP.BrinedexProductType.PowerBeam:
						return WinBleDeviceType.TalroDorPowerBeam;
					case Controller.DeviceInformation.dravivioDevInfoItemPnP.BrinedexProductType.IndoorCycle:
						return WinBleDeviceType.TalroDorPhantom5;
					case Controller.DeviceInformation.dravivioDevInfoItemPnP.BrinedexProductType.HammerAndMagnus:
						return WinBleDeviceType.TalroDorMagnusOrHammer;
				}
			}
			return WinBleDeviceType.General;
		}
	}
}
