/*
 * Links the Unity scene to the desktop app. If a port was given, Start connects to the app and
 * starts a background reader thread. That thread turns the stream into (command, data) pairs and
 * queues them. Update, on Unity's frame loop, drains the queue and hands each message to the
 * route, warm-up and cool-down controllers, the settings or the UI. Send frames outgoing commands
 * the same way and records when each command was last sent; its lock also keeps writes from
 * different threads apart.
 */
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
using MPCommon;
using UnityEngine;

namespace Assets.Scripts.Messaging
{
    /// <summary>
    /// The link to the desktop app: a TCP client on 127.0.0.1 at the -app-port the app passes, UTF-16 messages
    /// framed as the app frames them: command, data length and data, each followed by a space.
    /// Received commands go to the controllers on the frame loop.
    /// </summary>
    public class MessagingController : MonoBehaviourWithLog
    {
        /// <summary>
        /// Reader and Send both use UTF-16, and both sides count the data length in UTF-16 chars:
        /// Send uses json.Length and Parse counts string chars.
        /// </summary>
        private static readonly Encoding MessageEncoding = Encoding.Unicode;

        public RouteTrainingController routeTrainingController;
        public FreeRideTrainingController warmUpTrainingContoller;
        public FreeRideTrainingController coolDownTrainingController;
        public SettingsController settingsController;
        public NetworkController networkController;
        public UIContainer uiContainer;

        /// <summary>
        /// Filled by the reader thread and emptied on the main thread, hence a concurrent queue.
        /// </summary>
        private readonly ConcurrentQueue<KeyValuePair<string, string>> received = new ConcurrentQueue<KeyValuePair<string, string>>();
        private readonly Dictionary<string, DateTime> lastSend = new Dictionary<string, DateTime>();
        private TcpClient client;
        private NetworkStream stream;

        private void Start()
        {
            // A port of 0 means riding without the app. No client is made, so stream stays null
            // and Send only records times.
            int port = new CommandLineArgsParser().AppPort;
            if (port == 0)
            {
                logger.Info("No app port: riding without the app");
                return;
            }
            logger.Info("Connecting to the app on port {0}", port);
            client = new TcpClient();
            // Connect blocks Start until the app accepts and throws if nothing listens on the
            // port.
            client.Connect(IPAddress.Loopback, port);
            stream = client.GetStream();
            // A background thread does not keep the process alive when Unity quits.
            new Thread(Read) { IsBackground = true, Name = "MessagingController" }.Start();
            Send("connected", null);
        }

        private void OnDestroy()
        {
            // Closing the client makes a blocked read on the reader thread throw, and Read catches
            // that to end the thread.
            client?.Close();
        }

        private void Read()
        {
            // Text received but not yet a whole message. Parse returns the rest, so a message
            // split across reads is completed by the next chunk.
            string input = "";
            var reader = new StreamReader(stream, MessageEncoding);
            var buffer = new char[4096];
            try
            {
                // Read returns 0 when the app closes the connection, which ends the loop and the
                // thread.
                for (int read = reader.Read(buffer, 0, buffer.Length); read > 0; read = reader.Read(buffer, 0, buffer.Length))
                {
                    input += new string(buffer, 0, read);
                    input = Parse(input);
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
            KeyValuePair<string, string> message;
            // Handles every message queued since the last frame, in arrival order. A message that
            // throws is logged and skipped, and the rest still run.
            while (received.TryDequeue(out message))
            {
                try
                {
                    Process(message);
                }
                catch (Exception ex)
                {
                    logger.Error("Message {0} skipped: {1}", message.Key, ex.Message);
                }
            }
        }

        // queues each whole message of the input and returns what is left; a part that is no length is skipped
        private string Parse(string input)
        {
            while (true)
            {
                // Drops the space left after the previous message's data.
                input = input.TrimStart(' ');
                int commandEnd = input.IndexOf(' ');
                int lengthEnd = commandEnd < 0 ? -1 : input.IndexOf(' ', commandEnd + 1);
                // Without two spaces, command and length are not both complete yet, so the text
                // waits for more input.
                if (lengthEnd < 0)
                    return input;
                int length;
                // If the length field is not a number, the command is dropped and the length field
                // is read as the next command, to find the framing again.
                if (!int.TryParse(input.Substring(commandEnd + 1, lengthEnd - commandEnd - 1), out length))
                {
                    input = input.Substring(commandEnd + 1);
                    continue;
                }
                // Example: for "set_route 2 {} ", commandEnd is 9, lengthEnd is 11 and length is
                // 2. The data needs 11 + 2 + 1 = 14 chars, so it is complete once input has 14
                // chars, even before the trailing space arrives.
                if (lengthEnd + length + 1 > input.Length)
                    return input;
                // Zero-length data is queued as null, which is what Send writes for a null json.
                received.Enqueue(new KeyValuePair<string, string>(input.Substring(0, commandEnd), length == 0 ? null : input.Substring(lengthEnd + 1, length)));
                // Example: the remainder starts at 14, the trailing space, which the next pass
                // trims.
                input = input.Substring(lengthEnd + length + 1);
            }
        }

        private void Process(KeyValuePair<string, string> message)
        {
            logger.Debug("Processing message: {0}", message.Key);
            switch (message.Key)
            {
                case "set_environment":
                    SetEnvironment(JsonUtility.FromJson<EnvironmentData>(message.Value));
                    break;
                case "set_route":
                    var routeData = JsonUtility.FromJson<SetRouteData>(message.Value);
                    // Warm-up and cool-down get the route name before the route controller is
                    // initialized.
                    warmUpTrainingContoller.RouteName = routeData.routeName;
                    coolDownTrainingController.RouteName = routeData.routeName;
                    routeTrainingController.Initialize(routeData);
                    break;
                case "route_splits":
                    routeTrainingController.SetSplits(JsonUtility.FromJson<RouteSplitsData>(message.Value).splits ?? new SplitResult[0]);
                    break;
                case "add_rider":
                    var riderData = JsonUtility.FromJson<AddRiderData>(message.Value);
                    // One add_rider creates three rider objects from the same data, one for each
                    // training controller.
                    routeTrainingController.AddRealRider(new RouteRealRider(riderData));
                    warmUpTrainingContoller.AddRealRider(new FreeRideRealRider(riderData));
                    coolDownTrainingController.AddRealRider(new FreeRideRealRider(riderData));
                    break;
                case "update_rider":
                    var update = JsonUtility.FromJson<UpdateRiderData>(message.Value);
                    routeTrainingController.UpdateRealRiderByUserID(update.ID, update.samples);
                    warmUpTrainingContoller.UpdateRealRiderByUserID(update.ID, update.samples);
                    coolDownTrainingController.UpdateRealRiderByUserID(update.ID, update.samples);
                    break;
                case "add_virtual_rider":
                    routeTrainingController.AddVirtualRider(new VirtualRider(JsonUtility.FromJson<AddVirtualRiderData>(message.Value)));
                    break;
                case "remote_control":
                    uiContainer.OnRemoteControl(JsonUtility.FromJson<RemoteControlData>(message.Value).action);
                    break;
                default:
                    logger.Error("Unknown command: {0}", message.Key);
                    break;
            }
        }

        // the multiplayer server and the app id come with the environment
        private void SetEnvironment(EnvironmentData data)
        {
            // The settings are stored before the early return, so they are applied even without a
            // multiplayer server.
            settingsController.Settings = data;
            if (networkController == null || string.IsNullOrEmpty(data.mpServer))
                return;
            // mpServer is parsed with the controller's current port also passed in.
            IPEndPoint server = IpUtils.ParseIPEndPoint(data.mpServer, networkController.Port);
            networkController.IpAddress = server.Address.ToString();
            networkController.Port = server.Port;
            networkController.ClientAppId = data.appVersion;
        }

        public void Send(string command, string json)
        {
            json = json ?? "";
            // Example: Send("quit", null) writes "quit 0  ", which is the command, the length 0
            // and empty data, each followed by a space.
            byte[] bytes = MessageEncoding.GetBytes(command + " " + json.Length + " " + json + " ");
            lock (lastSend)
            {
                // The time is recorded even when there is no stream or the write fails, so
                // IntervalFromLastMessageSend works without the app.
                lastSend[command] = DateTime.UtcNow;
                if (stream == null)
                    return;
                try
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
                catch (Exception ex)
                {
                    // Write errors are logged and not thrown to the caller.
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
                // A command never sent gives double.MaxValue, so it reads as sent long ago.
                return lastSend.TryGetValue(command, out time) ? (DateTime.UtcNow - time).TotalSeconds : double.MaxValue;
            }
        }

        public void Quit()
        {
            logger.Info("Quit");
            // The quit command is written before Unity quits.
            Send("quit", null);
            Application.Quit();
        }
    }
}
