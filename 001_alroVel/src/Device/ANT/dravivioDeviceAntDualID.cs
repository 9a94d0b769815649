/*
 * Represents one logical device that answers on two ANT identities, each made of a device number,
 * a device type and a transmission type. Both triples are joined into one six-part, dash-separated
 * string kept in the inherited sDevID. That string is what XML serialization stores and what
 * IDValue parses back. ContainsID lets a single three-part ID be matched against either half.
 */
using System;
using System.Linq;
using System.Xml.Serialization;

namespace alroVel.Device.ANT
{
	public class dravivioDeviceAntDualID : dravivioDeviceAntID
	{
		protected int devID_2;

		protected int typeID_2;

		protected int txID_2;

		/// <summary>
		/// Rebuilds the cached string, e.g. 100, 11, 5, 200, 121, 1 become "100-11-5-200-121-1";
		/// every setter that changes a part calls this so IDValue stays in step.
		/// </summary>
		protected override void SetIDString()
		{
			this.sDevID = string.Format("{0}-{1}-{2}-{3}-{4}-{5}", new object[]
			{
				this.devID,
				this.typeID,
				this.txID,
				this.devID_2,
				this.typeID_2,
				this.txID_2
			});
		}

		public override bool ContainsID(dravivioDeviceID singleID)
		{
			// Matches by exact string compare against "dev-type-tx" of either half, so the single
			// ID must use the same decimal formatting.
			return singleID.IDValue.CompareTo(string.Format("{0}-{1}-{2}", this.devID, this.typeID, this.txID)) == 0 || singleID.IDValue.CompareTo(string.Format("{0}-{1}-{2}", this.devID_2, this.typeID_2, this.txID_2)) == 0;
		}

		public dravivioDeviceAntDualID()
		{
		}

		public dravivioDeviceAntDualID(dravivioDeviceAntID id1, dravivioDeviceAntID id2)
		{
			this.devID = id1.DeviceID;
			this.devID_2 = id2.DeviceID;
			this.typeID = id1.TypeID;
			this.typeID_2 = id2.TypeID;
			this.txID = id1.TransmissionID;
			this.txID_2 = id2.TransmissionID;
			this.SetIDString();
		}

		[XmlElement]
		public override string IDValue
		{
			get
			{
				return this.sDevID;
			}
			set
			{
				// Input without a dash, or input that does not split into exactly six parts, is
				// ignored and leaves the current ID untouched.
				if (value == null || !Enumerable.Contains<char>(value, '-'))
				{
					return;
				}
				string[] array = value.Split(new char[]
				{
					'-'
				});
				if (array.Length != 6)
				{
					return;
				}
				this.sDevID = value;
				this.devID = int.Parse(array[0]);
				this.typeID = int.Parse(array[1]);
				this.txID = int.Parse(array[2]);
				this.devID_2 = int.Parse(array[3]);
				this.typeID_2 = int.Parse(array[4]);
				this.txID_2 = int.Parse(array[5]);
			}
		}

		[XmlIgnore]
		public int SecondaryDeviceID
		{
			get
			{
				return this.devID_2;
			}
			set
			{
				// Each secondary part can be set only while it is still 0; a second assignment
				// throws.
				if (this.devID_2 != 0)
				{
					throw new InvalidOperationException("cannot update device ID !");
				}
				this.devID_2 = value;
				this.SetIDString();
			}
		}

		[XmlIgnore]
		public int SecondaryTypeID
		{
			get
			{
				return this.typeID_2;
			}
			set
			{
				if (this.typeID_2 != 0)
				{
					throw new InvalidOperationException("cannot update device ID !");
				}
				this.typeID_2 = value;
				this.SetIDString();
			}
		}

		[XmlIgnore]
		public int SecondaryTransmissionID
		{
			get
			{
				return this.txID_2;
			}
			set
			{
				if (this.txID_2 != 0)
				{
					throw new InvalidOperationException("cannot update device ID !");
				}
				this.txID_2 = value;
				this.SetIDString();
			}
		}

		public override string ToString()
		{
			return string.Format("Dev:{0}-{3} Type:{1}-{4} TX:{2}-{5}", new object[]
			{
				this.devID,
				this.typeID,
				this.txID,
				this.devID_2,
				this.typeID_2,
				this.txID_2
			});
		}
	}
}
