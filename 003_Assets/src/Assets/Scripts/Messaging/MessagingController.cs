using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Assets.Scripts.Messaging.Data;
using Assets.Scripts.Network;
using Assets.Scripts.Utils;
using EvriNia.AR.Shared;
using MPCommon;
using UnityEngine;

namespace Assets.Scripts.Messaging
{
    /// <summary>
    /// The link to the desktop app: a TCP client on 127.0.0.1 at the -app-port the app passes, UTF-16 messages
    /// framed as UnityMessage. Received commands go to the controllers on the frame loop.
    /// </summary>
    public class MessagingController : MonoBehaviourWithLog
    {
        private static readonly Encoding MessageEncoding = Encoding.Unicode;

        public RouteTrainingController routeTrainingController;
        public FreeRideTrainingController warmUpTrainingContoller;
        public FreeRideTrainingController coolDownTrainingController;
        public SettingsController settingsController;
        public NetworkController networkController;
        public UIContainer uiContainer;

        private readonly ConcurrentQueue<UnityMessage> received = new ConcurrentQueue<UnityMessage>();
        private readonly Dictionary<string, DateTime> lastSend = new Dictionary<string, DateTime>();
        private TcpClient client;
        private NetworkStream stream;

        private void Start()
        {
            int port = new CommandLineArgsParser().AppPort;
            if (port == 0)
            {
                logger.Info("No app port: riding without the app");
                return;
            }
            logger.Info("Connecting to the app on port {0}", port);
            client = new TcpClient();
            client.Connect(IPAddress.Loopback, port);
            stream = client.GetStream();
            new Thread(Read) { IsBackground = true, Name = "MessagingController" }.Start();
            Send(UnityMessage.ConnectedCommand, null);
        }

        private void OnDestroy()
        {
            client?.Close();
        }

        private void Read()
        {
            var parser = new UnityMessageParser();
            var reader = new StreamReader(stream, MessageEncoding);
            var buffer = new char[4096];
            try
            {
                for (int read = reader.Read(buffer, 0, buffer.Length); read > 0; read = reader.Read(buffer, 0, buffer.Length))
                {
                    parser.AddInput(new string(buffer, 0, read));
                    foreach (UnityMessage message in parser.ParseAll())
                        received.Enqueue(message);
                }
            }
            catch (IOException ex)
            {
                logger.Info("App connection closed: {0}", ex.Message);
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void Update()
        {
            UnityMessage message;
            while (received.TryDequeue(out message))
            {
                try
                {
                    Process(message);
                }
                catch (Exception ex)
                {
                    logger.Error("Message {0} skipped: {1}", message.Command, ex.Message);
                }
            }
        }

        private void Process(UnityMessage message)
        {
            logger.Debug("Processing message: {0}", message.Command);
            switch (message.Command)
            {
                case UnityMessage.SetEnvironmentCommand:
                    SetEnvironment(JsonUtility.FromJson<EnvironmentData>(message.Data));
                    break;
                case UnityMessage.SetRouteCommand:
                    var routeData = JsonUtility.FromJson<SetRouteData>(message.Data);
                    warmUpTrainingContoller.RouteName = routeData.routeName;
                    coolDownTrainingController.RouteName = routeData.routeName;
                    routeTrainingController.Initialize(routeData);
                    break;
                case UnityMessage.RouteSplitsCommand:
                    routeTrainingController.SetSplits(JsonUtility.FromJson<RouteSplitsData>(message.Data).splits ?? new SplitResult[0]);
                    break;
                case UnityMessage.AddRiderCommand:
                    var riderData = JsonUtility.FromJson<AddRiderData>(message.Data);
                    routeTrainingController.AddRealRider(new RouteRealRider(riderData));
                    warmUpTrainingContoller.AddRealRider(new FreeRideRealRider(riderData));
                    coolDownTrainingController.AddRealRider(new FreeRideRealRider(riderData));
                    break;
                case UnityMessage.UpdateRiderCommand:
                    var update = JsonUtility.FromJson<UpdateRiderData>(message.Data);
                    routeTrainingController.UpdateRealRiderByUserID(update.ID, update.samples);
                    warmUpTrainingContoller.UpdateRealRiderByUserID(update.ID, update.samples);
                    coolDownTrainingController.UpdateRealRiderByUserID(update.ID, update.samples);
                    break;
                case UnityMessage.AddVirtualRiderCommand:
                    routeTrainingController.AddVirtualRider(new VirtualRider(JsonUtility.FromJson<AddVirtualRiderData>(message.Data)));
                    break;
                case UnityMessage.RemoteControlCommand:
                    uiContainer.OnRemoteControl(JsonUtility.FromJson<RemoteControlData>(message.Data).action);
                    break;
                default:
                    logger.Error("Unknown command: {0}", message.Command);
                    break;
            }
        }

        // the multiplayer server and the app id come with the environment
        private void SetEnvironment(EnvironmentData data)
        {
            settingsController.Settings = data;
            if (networkController == null || string.IsNullOrEmpty(data.mpServer))
                return;
            IPEndPoint server = IpUtils.ParseIPEndPoint(data.mpServer, networkController.Port);
            networkController.IpAddress = server.Address.ToString();
            networkController.Port = server.Port;
            networkController.ClientAppId = data.appVersion;
        }

        public void Send(string command, string json)
        {
            byte[] bytes = MessageEncoding.GetBytes(UnityMessage.BuildMessage(command, json));
            lock (lastSend)
            {
                lastSend[command] = DateTime.UtcNow;
                if (stream == null)
                    return;
                try
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
                catch (Exception ex)
                {
                    logger.Error("Send {0} failed: {1}", command, ex.Message);
                }
            }
        }

        // seconds since the command was last sent
        public double IntervalFromLastMessageSend(string command)
        {
            lock (lastSend)
            {
                DateTime time;
                return lastSend.TryGetValue(command, out time) ? (DateTime.UtcNow - time).TotalSeconds : double.MaxValue;
            }
        }

        public void Quit()
        {
            logger.Info("Quit");
            Send(UnityMessage.QuitCommand, null);
            Application.Quit();
        }
    }
}
