/*
 * Connects to the multiplayer server over TCP and exchanges rider data with a game-side worker.
 * Start runs the connection on a background task, which reads packets, parses them and queues an
 * action for each one. Poll runs those actions on the caller's thread and, while connected, drives
 * the two send timers. Every queued action first checks that its connection is still the current
 * tcpClient, so work left over from a stopped or replaced connection is dropped. All state changes
 * go through SetState.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;
using MPCommon.Messages;

namespace MPCommon
{
    /// <summary>
    /// A Refused packet carries a ClientState as one byte, so the numeric values of these members
    /// are part of the protocol.
    /// </summary>
    public enum ClientState
    {
        Disconnected,
        Connecting,
        Connected,
        ConnectionFailed,
        ServerRefusedOldClient,
        ServerRefusedRiderAlreadyConnected
    }

    /// <summary>
    /// The game's side of a ride with others: what the client sends and what it got.
    /// </summary>
    public interface IClientWorker
    {
        RoomId RoomId { get; }

        void FillRidersInfo(RidersInfoMessage msg);

        void FillRidersRuntimeData(RidersRuntimeDataMessage msg);

        void UpdateRidersInfo(RidersInfoMessage msg);

        void UpdateRidersRuntimeData(RidersRuntimeDataMessage msg, RidersInfoRequestMessage infoRequestMsg);
    }

    /// <summary>
    /// Client of the multiplayer server. Network work runs in the background; Poll() hands what came in to the
    /// worker and sends the riders' data, on the caller's thread.
    /// </summary>
    public class Client
    {
        private static readonly TimeSpan RuntimeDataInterval = TimeSpan.FromMilliseconds(250);
        private static readonly TimeSpan RidersInfoInterval = TimeSpan.FromSeconds(5);

        private readonly string appId;
        private readonly IClientWorker worker;
        /// <summary>
        /// Filled by the background task and drained only by Poll, so the worker and StateChanged
        /// are called only on Poll's thread.
        /// </summary>
        private readonly ConcurrentQueue<Action> received = new ConcurrentQueue<Action>();
        private readonly PollTimer runtimeDataTimer;
        private readonly PollTimer ridersInfoTimer;
        private TcpClient tcpClient;
        private Stream stream;

        public Client(string appId, IClientWorker worker)
        {
            this.appId = appId ?? string.Empty;
            this.worker = worker;
            runtimeDataTimer = new PollTimer(SendRuntimeData, RuntimeDataInterval);
            ridersInfoTimer = new PollTimer(SendRidersInfo, RidersInfoInterval);
        }

        public event EventHandler<ClientState> StateChanged;

        public ClientState State { get; private set; }

        public void Start(string ip, int port)
        {
            var tcp = new TcpClient();
            // The new TcpClient becomes the current connection before the task starts, so the
            // queued actions that compare against it are valid from the beginning.
            tcpClient = tcp;
            SetState(ClientState.Connecting);
            Task.Run(() => Run(tcp, ip, port));
        }

        public void Stop()
        {
            // Clearing tcpClient turns every action still queued from this connection into a
            // no-op, and closing the socket ends the reader task through its first catch.
            tcpClient?.Close();
            tcpClient = null;
            stream = null;
            SetState(ClientState.Disconnected);
        }

        public void Poll()
        {
            Action action;
            // Actions run in the order the background task queued them, so Welcome is applied
            // before any later data from the same connection.
            while (received.TryDequeue(out action))
                action();
            if (State == ClientState.Connected)
            {
                runtimeDataTimer.Poll();
                ridersInfoTimer.Poll();
            }
        }

        private void Run(TcpClient tcp, string ip, int port)
        {
            try
            {
                tcp.Connect(ip, port);
                Stream s = tcp.GetStream();
                var hello = new RidersInfoMessage();
                // The Hello is built and sent from Poll's thread so the worker is called only
                // there; it uses s directly because stream is set only after Welcome.
                received.Enqueue(() =>
                {
                    if (tcpClient != tcp)
                        return;
                    worker.FillRidersInfo(hello);
                    Send(s, PacketType.Hello, w =>
                    {
                        w.Write(appId);
                        Wire.Write(w, worker.RoomId);
                        Wire.Write(w, hello);
                    });
                });
                PacketType type;
                // Wire.Receive returns null when the server closes the stream, which ends the loop
                // without an exception.
                for (BinaryReader body = Wire.Receive(s, out type); body != null; body = Wire.Receive(s, out type))
                {
                    // The body is parsed here on the background thread; only applying the result
                    // waits for Poll.
                    Action action = Handle(s, type, body);
                    received.Enqueue(() => { if (tcpClient == tcp) action(); });
                }
            }
            catch (Exception) when (tcpClient != tcp)
            {
                // An exception after Stop or a new Start comes from the connection that was
                // already abandoned, so it is dropped silently.
                return;
            }
            catch (Exception)
            {
                received.Enqueue(() => { if (tcpClient == tcp) SetState(ClientState.ConnectionFailed); });
                return;
            }
            // After a clean end of stream, a connected client becomes Disconnected and one that
            // was never welcomed becomes ConnectionFailed.
            received.Enqueue(() =>
            {
                if (tcpClient == tcp && State == ClientState.Connected) SetState(ClientState.Disconnected);
                else if (tcpClient == tcp && State == ClientState.Connecting) SetState(ClientState.ConnectionFailed);
            });
        }

        private Action Handle(Stream s, PacketType type, BinaryReader body)
        {
            switch (type)
            {
                case PacketType.Welcome:
                    return () =>
                    {
                        // The shared stream is set only here, so Send ignores runtime data and
                        // info requests until the server has accepted the client.
                        stream = s;
                        SetState(ClientState.Connected);
                        runtimeDataTimer.ForceInvoke();
                    };
                case PacketType.Refused:
                    // The reason byte is read now because the body is not kept for the deferred
                    // action; for example, 4 becomes ServerRefusedOldClient.
                    var reason = (ClientState)body.ReadByte();
                    return () => SetState(reason);
                case PacketType.RidersInfo:
                    var info = Wire.ReadRidersInfo(body);
                    return () => worker.UpdateRidersInfo(info);
                case PacketType.RidersRuntimeData:
                    var data = Wire.ReadRidersRuntimeData(body);
                    return () =>
                    {
                        // The worker may add rider ids to this request; it is sent only if at
                        // least one id was added.
                        var request = new RidersInfoRequestMessage();
                        worker.UpdateRidersRuntimeData(data, request);
                        if (request.RiderIds.Count > 0)
                            Send(stream, PacketType.RidersInfoRequest, w => Wire.Write(w, request));
                    };
                default:
                    return () => { };
            }
        }

        private void SendRuntimeData()
        {
            var msg = new RidersRuntimeDataMessage();
            worker.FillRidersRuntimeData(msg);
            Send(stream, PacketType.RidersRuntimeData, w => Wire.Write(w, msg));
        }

        private void SendRidersInfo()
        {
            var msg = new RidersInfoMessage();
            worker.FillRidersInfo(msg);
            Send(stream, PacketType.RidersInfo, w => Wire.Write(w, msg));
        }

        private void Send(Stream s, PacketType type, Action<BinaryWriter> body)
        {
            if (s == null)
                return;
            try
            {
                Wire.Send(s, type, body);
            }
            catch (Exception)
            {
                // A failed write sets Disconnected instead of letting the exception reach Poll's
                // caller.
                SetState(ClientState.Disconnected);
            }
        }

        private void SetState(ClientState state)
        {
            // Setting a state equal to the current one does nothing, so StateChanged fires only on
            // an actual change.
            if (State == state)
                return;
            State = state;
            StateChanged?.Invoke(this, state);
        }
    }
}
