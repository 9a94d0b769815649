// Stand-in for the multiplayer game server: keeps rooms of riders on 127.0.0.1 and relays each rider's info and
// runtime data to the others in its room, in the MPCommon wire format.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using MPCommon;
using MPCommon.Messages;

namespace MultiplayerServer
{
    public class MultiplayerServer : IDisposable
    {
        public const int DefaultPort = 14325;
        private static readonly TimeSpan BroadcastInterval = TimeSpan.FromMilliseconds(250);

        private readonly object sync = new object();
        private readonly Dictionary<int, RiderState> riders = new Dictionary<int, RiderState>();
        private TcpListener listener;
        private Timer broadcastTimer;

        private class Connection
        {
            public Stream Stream;
            public RoomId Room;
        }

        private class RiderState
        {
            public Connection Owner;
            public RiderInfo Info;
            public RiderRuntimeData Data;
            public DateTime ReceivedAt;
        }

        // clients whose app version is lower are refused
        public Version MinClientVersion { get; set; } = new Version(0, 0);

        public int Port { get; private set; }

        public void Start(int port = DefaultPort)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            broadcastTimer = new Timer(_ => Broadcast(), null, BroadcastInterval, BroadcastInterval);
            Task.Run(Accept);
        }

        public void Dispose()
        {
            broadcastTimer?.Dispose();
            listener?.Stop();
        }

        private async Task Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            var connection = new Connection { Stream = client.GetStream() };
            try
            {
                if (Join(connection))
                {
                    PacketType type;
                    for (BinaryReader body = Wire.Receive(connection.Stream, out type); body != null; body = Wire.Receive(connection.Stream, out type))
                        Handle(connection, type, body);
                }
            }
            catch (IOException)
            {
            }
            finally
            {
                Leave(connection);
                client.Close();
            }
        }

        private bool Join(Connection connection)
        {
            PacketType type;
            BinaryReader body = Wire.Receive(connection.Stream, out type);
            if (body == null || type != PacketType.Hello)
                return false;
            string appId = body.ReadString();
            connection.Room = Wire.ReadRoomId(body);
            RidersInfoMessage hello = Wire.ReadRidersInfo(body);

            Version version;
            if (Version.TryParse(appId, out version) && version < MinClientVersion)
                return Refuse(connection, ClientState.ServerRefusedOldClient);
            lock (sync)
            {
                if (hello.Riders.Any(r => riders.ContainsKey(r.Id)))
                    return Refuse(connection, ClientState.ServerRefusedRiderAlreadyConnected);
                foreach (RiderInfo info in hello.Riders)
                    riders[info.Id] = new RiderState { Owner = connection, Info = info };
                Wire.Send(connection.Stream, PacketType.Welcome, null);
                SendInfo(connection, Others(connection).Select(r => r.Info));
                foreach (Connection other in Others(connection).Select(r => r.Owner).Distinct())
                    SendInfo(other, hello.Riders);
            }
            Console.WriteLine("Riders {0} joined room {1}/{2}", string.Join(",", hello.Riders.Select(r => r.Id)), connection.Room.Kind, connection.Room.Id);
            return true;
        }

        private static bool Refuse(Connection connection, ClientState reason)
        {
            Wire.Send(connection.Stream, PacketType.Refused, w => w.Write((byte)reason));
            return false;
        }

        private void Handle(Connection connection, PacketType type, BinaryReader body)
        {
            lock (sync)
            {
                switch (type)
                {
                    case PacketType.RidersInfo:
                        var info = Wire.ReadRidersInfo(body);
                        info.Riders.RemoveAll(r => !Owns(connection, r.Id));
                        info.Riders.ForEach(r => riders[r.Id].Info = r);
                        foreach (Connection other in Others(connection).Select(r => r.Owner).Distinct())
                            SendInfo(other, info.Riders);
                        break;
                    case PacketType.RidersRuntimeData:
                        foreach (RiderRuntimeData data in Wire.ReadRidersRuntimeData(body).RidersData.Where(d => Owns(connection, d.Id)))
                        {
                            riders[data.Id].Data = data;
                            riders[data.Id].ReceivedAt = DateTime.UtcNow;
                        }
                        break;
                    case PacketType.RidersInfoRequest:
                        var request = Wire.ReadRidersInfoRequest(body);
                        SendInfo(connection, Others(connection).Where(r => request.RiderIds.Contains(r.Info.Id)).Select(r => r.Info));
                        break;
                }
            }
        }

        private void Leave(Connection connection)
        {
            lock (sync)
            {
                List<RiderState> gone = riders.Values.Where(r => r.Owner == connection).ToList();
                if (gone.Count == 0)
                    return;
                gone.ForEach(r => riders.Remove(r.Info.Id));
                var msg = new RidersRuntimeDataMessage();
                msg.RidersData.AddRange(gone.Select(r => new RiderRuntimeData { Id = r.Info.Id, Status = RiderStatus.Disconnected }));
                foreach (Connection other in Others(connection).Select(r => r.Owner).Distinct())
                    TrySend(other, PacketType.RidersRuntimeData, w => Wire.Write(w, msg));
                Console.WriteLine("Riders {0} left", string.Join(",", gone.Select(r => r.Info.Id)));
            }
        }

        // each client gets the latest data of the others in its room, with its age
        private void Broadcast()
        {
            lock (sync)
            {
                foreach (Connection connection in riders.Values.Select(r => r.Owner).Distinct().ToList())
                {
                    var msg = new RidersRuntimeDataMessage();
                    foreach (RiderState rider in Others(connection).Where(r => r.Data != null))
                    {
                        RiderRuntimeData d = rider.Data;
                        msg.RidersData.Add(new RiderRuntimeData
                        {
                            Id = d.Id, CadenceInner = d.CadenceInner, Power = d.Power, Distance = d.Distance, Speed = d.Speed, Status = d.Status,
                            Time = (int)(DateTime.UtcNow - rider.ReceivedAt).TotalMilliseconds
                        });
                    }
                    if (msg.RidersData.Count > 0)
                        TrySend(connection, PacketType.RidersRuntimeData, w => Wire.Write(w, msg));
                }
            }
        }

        private bool Owns(Connection connection, int riderId)
        {
            RiderState rider;
            return riders.TryGetValue(riderId, out rider) && rider.Owner == connection;
        }

        private IEnumerable<RiderState> Others(Connection connection)
        {
            return riders.Values.Where(r => r.Owner != connection && r.Owner.Room.Equals(connection.Room)).ToList();
        }

        private static void SendInfo(Connection connection, IEnumerable<RiderInfo> infos)
        {
            var msg = new RidersInfoMessage();
            msg.Riders.AddRange(infos);
            if (msg.Riders.Count > 0)
                TrySend(connection, PacketType.RidersInfo, w => Wire.Write(w, msg));
        }

        private static void TrySend(Connection connection, PacketType type, Action<BinaryWriter> body)
        {
            try
            {
                Wire.Send(connection.Stream, type, body);
            }
            catch (Exception)
            {
                // the client is gone; its reader ends and it leaves
            }
        }
    }
}
