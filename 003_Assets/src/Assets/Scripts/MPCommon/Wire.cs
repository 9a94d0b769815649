/*
 * Defines the multiplayer packet framing and the binary layout of each message. Send builds a
 * whole packet in memory, then writes it in one call while holding a lock on the stream, so
 * packets sent from different threads do not interleave. Receive reads the 4-byte length and then
 * exactly that many bytes, and returns a reader over the body after the type byte. Each Write/Read
 * pair lays a message out as an int32 count followed by fixed-order fields, so a Read must mirror
 * its Write field for field.
 */
using System;
using System.IO;
using MPCommon.Messages;

namespace MPCommon
{
    public enum RideKind : byte
    {
        Route = 1
    }

    public struct RoomId
    {
        public RoomId(RideKind kind, int id)
        {
            Kind = kind;
            Id = id;
        }

        public RideKind Kind { get; }
        public int Id { get; }
    }

    /// <summary>
    /// These byte values are sent as each packet's type byte, so they must match on client and
    /// server.
    /// </summary>
    public enum PacketType : byte
    {
        Hello = 1,              // client: app id, room, riders info
        Refused = 2,            // server: the ClientState why
        Welcome = 3,            // server: joined the room
        RidersInfo = 4,
        RidersRuntimeData = 5,
        RidersInfoRequest = 6
    }

    /// <summary>
    /// The multiplayer wire format: each packet is its length (int32), its type (a byte) and its body, little-endian.
    /// </summary>
    public static class Wire
    {
        public static void Send(Stream stream, PacketType type, Action<BinaryWriter> body)
        {
            var buffer = new MemoryStream();
            var writer = new BinaryWriter(buffer);
            // A placeholder length goes first and is overwritten once the body size is known.
            writer.Write(0);
            writer.Write((byte)type);
            body?.Invoke(writer);
            writer.Seek(0, SeekOrigin.Begin);
            // The length counts the type byte and the body but not the length field itself: a
            // packet with an empty body has length 1 and takes 5 bytes in all.
            writer.Write((int)buffer.Length - 4);
            lock (stream)
            {
                // GetBuffer can be longer than the data written, so only the first Length bytes
                // are sent.
                stream.Write(buffer.GetBuffer(), 0, (int)buffer.Length);
            }
        }

        /// <returns>The packet's body, or null when the stream ended.</returns>
        public static BinaryReader Receive(Stream stream, out PacketType type)
        {
            // The type stays 0, which is no PacketType member, whenever null is returned.
            type = 0;
            byte[] length = ReadExactly(stream, 4);
            if (length == null)
                return null;
            // A declared length of 0 gives an empty packet, which is treated like the end of the
            // stream.
            byte[] packet = ReadExactly(stream, BitConverter.ToInt32(length, 0));
            if (packet == null || packet.Length == 0)
                return null;
            type = (PacketType)packet[0];
            // The reader skips the type byte, so a body of n bytes comes from a declared length of
            // n+1.
            return new BinaryReader(new MemoryStream(packet, 1, packet.Length - 1));
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            var data = new byte[count];
            for (int read = 0; read < count;)
            {
                // Read may return fewer bytes than requested, so the loop continues until count
                // bytes have arrived; 0 means the stream ended, before or in the middle of a
                // packet.
                int n = stream.Read(data, read, count - read);
                if (n == 0)
                    return null;
                read += n;
            }
            return data;
        }

        public static void Write(BinaryWriter w, RoomId room)
        {
            w.Write((byte)room.Kind);
            // A RoomId takes 5 bytes: the kind byte, then the int32 id.
            w.Write(room.Id);
        }

        public static RoomId ReadRoomId(BinaryReader r) => new RoomId((RideKind)r.ReadByte(), r.ReadInt32());

        public static void Write(BinaryWriter w, RidersInfoMessage msg)
        {
            w.Write(msg.Riders.Count);
            foreach (RiderInfo info in msg.Riders)
            {
                w.Write(info.Id);
                // BinaryWriter writes strings with a length prefix; a null name or URL is sent as
                // empty and comes back as an empty string.
                w.Write(info.Username ?? string.Empty);
                w.Write(info.AvatarUrl ?? string.Empty);
                w.Write(info.IsRace);
                w.Write((byte)info.Gender);
                w.Write(info.Color.R);
                w.Write(info.Color.G);
                w.Write(info.Color.B);
                w.Write(info.Ftp);
            }
        }

        public static RidersInfoMessage ReadRidersInfo(BinaryReader r)
        {
            var msg = new RidersInfoMessage();
            // A count of zero or less produces an empty message.
            for (int n = r.ReadInt32(); n > 0; n--)
            {
                msg.Riders.Add(new RiderInfo
                {
                    Id = r.ReadInt32(),
                    Username = r.ReadString(),
                    AvatarUrl = r.ReadString(),
                    IsRace = r.ReadBoolean(),
                    Gender = (RiderGender)r.ReadByte(),
                    Color = new MPColor(r.ReadByte(), r.ReadByte(), r.ReadByte()),
                    Ftp = r.ReadSingle()
                });
            }
            return msg;
        }

        public static void Write(BinaryWriter w, RidersRuntimeDataMessage msg)
        {
            w.Write(msg.RidersData.Count);
            foreach (RiderRuntimeData data in msg.RidersData)
            {
                w.Write(data.Id);
                // CadenceInner is sent raw so that the 255 no-cadence marker survives. Each rider
                // entry takes 22 bytes: 4+1+4+4+4+1+4.
                w.Write(data.CadenceInner);
                w.Write(data.Power);
                w.Write(data.Distance);
                w.Write(data.Speed);
                w.Write((byte)data.Status);
                w.Write(data.Time);
            }
        }

        public static RidersRuntimeDataMessage ReadRidersRuntimeData(BinaryReader r)
        {
            var msg = new RidersRuntimeDataMessage();
            for (int n = r.ReadInt32(); n > 0; n--)
            {
                msg.RidersData.Add(new RiderRuntimeData
                {
                    Id = r.ReadInt32(),
                    CadenceInner = r.ReadByte(),
                    Power = r.ReadSingle(),
                    Distance = r.ReadSingle(),
                    Speed = r.ReadSingle(),
                    Status = (RiderStatus)r.ReadByte(),
                    Time = r.ReadInt32()
                });
            }
            return msg;
        }

        public static void Write(BinaryWriter w, RidersInfoRequestMessage msg)
        {
            w.Write(msg.RiderIds.Count);
            foreach (int id in msg.RiderIds)
                w.Write(id);
        }

        public static RidersInfoRequestMessage ReadRidersInfoRequest(BinaryReader r)
        {
            var msg = new RidersInfoRequestMessage();
            for (int n = r.ReadInt32(); n > 0; n--)
                msg.AddRiderId(r.ReadInt32());
            return msg;
        }
    }
}
