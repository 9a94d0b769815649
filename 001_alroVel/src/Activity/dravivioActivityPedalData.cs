/*
 * Collects pedal-sensor packets for each leg and turns them into a compact JSON payload. Add
 * pushes packets onto a per-leg concurrent stack. Encoding takes a snapshot, restores arrival
 * order, writes each packet through a BinaryWriter into a GZip stream and Base64-encodes the
 * result. GetJsonObject joins both legs under a fixed version tag, and FilePath records where the
 * storage manager keeps the saved copy.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using alroVel.Collections;
using alroVel.Device.PedalData;
using alroVel.IO;

namespace alroVel.Activity
{
	public class dravivioActivityPedalDataLeg
	{
		public bool IsEmpty => Data.IsEmpty;

		public void Add(dravivioBlePedalDataPacket packet)
		{
			// A ConcurrentStack lets several threads push packets without extra locking.
			Data.Push( packet );
		}

		public string GetStringEncoded()
		{
			dravivioBlePedalDataPacket[] packets = GetData();
			// An empty leg encodes to null, so its JSON field stays unset.
			if (packets.Length == 0)
			{
				return null;
			}
			return dravivioEncoder.ToBase64GzipString(s => WriteData(packets, s));
		}

		private void WriteData(dravivioBlePedalDataPacket[] packets, GZipStream gzipStream)
		{
			// Disposing the writer also closes the GZip stream, which completes the compressed
			// data.
			using (BinaryWriter writer = new BinaryWriter(gzipStream, Encoding.ASCII))
			{
				foreach(dravivioBlePedalDataPacket p in packets)
					p.WriteTo(writer);
			}
		}

		private dravivioBlePedalDataPacket[] GetData()
		{
			dravivioBlePedalDataPacket[] data = Data.ToArray();
			// ConcurrentStack.ToArray lists the newest item first, so reversing restores push
			// order: pushes A, B, C snapshot as C, B, A and come out as A, B, C.
			data = data.Reverse().ToArray(data.Length);
			return data;
		}

		private ConcurrentStack<dravivioBlePedalDataPacket> Data { get; } = new ConcurrentStack<dravivioBlePedalDataPacket>();
	}

	public class dravivioActivityPedalData
	{
		public string FilePath { get; set; }

		/// <summary>
		/// Empty only when neither leg holds a packet.
		/// </summary>
		public bool IsEmpty => Left.IsEmpty && Right.IsEmpty;

		private dravivioActivityPedalDataLeg Left { get; } = new dravivioActivityPedalDataLeg();

		private dravivioActivityPedalDataLeg Right { get; } = new dravivioActivityPedalDataLeg();

		public dravivioActivityPedalDataLeg Get(bool isLeft)
		{
			return isLeft ? Left : Right;
		}

		public void Add(bool isLeft, dravivioBlePedalDataPacket packet)
		{
			Get(isLeft).Add(packet);
		}

		[SuppressMessage( "Style", "SA1201:Elements should appear in the correct " +
			"order", Justification = "JsonObject class is only for data transfer." )]
		[DataContract]
		public class JsonObject
		{
			[DataMember(Name = "version")]
			public string Version { get { return "P1_1"; } set {} }
			[DataMember(Name = "left", IsRequired = false)]
			public string Left { get; set; }
			[DataMember(Name = "right", IsRequired = false)]
			public string Right { get; set; }
		}

		public JsonObject GetJsonObject()
		{
			// With no packets at all the result is null, not an object with two null fields.
			if (IsEmpty)
			{
				return null;
			}
			return new JsonObject
				{
					Left = Left.GetStringEncoded(),
					Right = Right.GetStringEncoded()
				};
		}

		public string GetJsonString()
		{
			return JsonHelper.SaveJsonToString(GetJsonObject());
		}
	}
}
