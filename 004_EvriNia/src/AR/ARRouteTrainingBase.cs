/*
 * Runs an AR route ride: it starts the IPC server, launches the AR process pointed at its port,
 * and reads and dispatches the messages that come back. On "connected" it sends environment,
 * route, splits and one add_rider per user, then starts the users. From then on, user value
 * changes and remote control actions are pushed as update_rider and remote_control. A 60 s
 * one-shot timer stops everything if no client has connected. When the process exits, users are
 * stopped, the server is disposed and the main window is restored on the UI thread. Subclasses
 * supply the route data and may change how riders are added.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using alroVel;
using alroVel.Activity;
using alroVel.AR;
using alroVel.Device;
using alroVel.Route;
using alroVel.Training.AR;
using alroVel.User;
using log4net;
using EvriNia.Activities.Detail;
using EvriNia.AR.Shared;
using EvriNia.AR.Shared.Data;
using EvriNia.Helper;
using EvriNia.Main;
using EvriNia.Properties;
using EvriNia.Routes;

namespace EvriNia.AR
{
    public class ARRouteTrainingBase
    {
        /// <summary>
        /// After this time, AR process must call Connected event.
        /// </summary>
        private const int HealthCheckTime = 60000;

        private static readonly log4net.ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());

        private readonly IEventAggregator messenger;
        private readonly dravivioActivityManager activityManager;
        private readonly ARIpcServer server;
        private readonly ARProcess unityProcess;
        /// <summary>
        /// Created disabled (infinite due time) and armed only at the end of StartAR.
        /// </summary>
        private readonly Timer healthCheckTimer;
        private readonly UnityMessageParser messageParser = new UnityMessageParser();

        protected readonly dravivioTrainingARLocalUser mainUser;
        protected readonly dravivioRoute route;
        protected readonly AREnvironmentDataConverter environmentDataConverter;
        protected readonly RiderDataFactory riderDataFactory;
        protected readonly VideoTypeSelection videoTypeSelection;
        /// <summary>
        /// Training users keyed by user id; incoming slope, power and gear messages find their
        /// target here. The main user is always present.
        /// </summary>
        protected readonly Dictionary<int, dravivioTrainingARLocalUser> users = new Dictionary<int, dravivioTrainingARLocalUser>();
        
        public ARRouteTrainingBase(
            MultiplayerServerInfo serverInfo,
            dravivioUser mainUser,
            dravivioRoute route,
            VideoTypeSelection videoTypeSelection)
        {
            this.route = route;
            this.videoTypeSelection = videoTypeSelection;
            
            messenger = IoC.Get<IEventAggregator>();
            activityManager = IoC.Get<dravivioActivityManager>();
            this.mainUser = new dravivioTrainingARLocalUser(mainUser, activityManager);
            users.Add(mainUser.Id, this.mainUser);
            
            environmentDataConverter = new AREnvironmentDataConverter(mainUser, serverInfo);
            riderDataFactory = new RiderDataFactory();
            server = new ARIpcServer();
            unityProcess = new ARProcess();
            unityProcess.Exited += UnityProcess_Exited;
            healthCheckTimer = new Timer(HealthCheckTick, null, Timeout.Infinite, Timeout.Infinite);
        }

        public event TypedEventHandler<ARRouteTrainingBase, object> Exited;

        public void StartAR(ScreenInfo screen)
        {
            // Trainings are imported and every user is initialised before the AR client can ask
            // for them.
            activityManager.ImportAllTrainings();
            foreach (var trainingUser in users.Values)
            {
                trainingUser.Init();
            }
            try
            {
                server.Start();
            }
            catch (Exception ex)
            {
                log.Error("Cannot start IPC server on localhost.", ex);
                throw new VTException("Cannot start IPC server on localhost.", ex);
            }
            // The accept and read loop starts before the process is launched, so the client's
            // connection is waited for from its first moment.
            Task.Run(ServerReadAsync);
            unityProcess.ArgAdapter = screen.UnityNumber;
            unityProcess.ArgFullScreen = RideSettings.Default.Fullscreen;
            unityProcess.ArgPort = server.Port;
            unityProcess.ArgLogFilePath = SydenorIni.ARLogFile;
            unityProcess.ArgRouteTest = SydenorIni.ARRouteTest;
            try
            {
                unityProcess.Start();
            }
            catch (Exception ex)
            {
                // Disposing the server ends the pending accept, so the read loop exits when the
                // process cannot start.
                server.Dispose();
                throw ex;
            }
            DisplayHelper.ScreenSaverEnable(false);
            Application.Current.MainWindow.Hide();
            // Fires once, HealthCheckTime ms later; the callback then disposes the timer.
            healthCheckTimer.Change(HealthCheckTime, Timeout.Infinite);
        }

        public void Stop()
        {
            // Users are stopped first; killing the process then raises the exit handler, which
            // restores the UI.
            UsersStop();
            unityProcess.Stop();
        }

        protected virtual SetRouteData CreateRouteData(RouteDataFactory routeDataFactory)
        {
            // Subclasses must override this; the base class has no route data of its own.
            throw new NotImplementedException("Descendants has override.");
        }

        protected virtual AddRiderData CreateAddRider(dravivioTrainingARLocalUser trainingUser)
        {
            // Default rider; subclasses can replace it, for example for online riders.
            return riderDataFactory.CreateRider(trainingUser);
        }

        protected virtual void AfterConnected()
        {
        }
        
        private void UnityProcess_Exited(object sender, EventArgs e)
        {
            healthCheckTimer.Dispose();
            UsersStop();
            // Read before dispatching, so the UI callback uses the activity as it was when the
            // process exited.
            var resultActivity = mainUser.MainActivity;
            server.Dispose();
            // Window and screen saver changes are posted to the UI thread because this handler
            // runs on the process event thread.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                Application.Current.MainWindow.Show();
                DisplayHelper.ScreenSaverEnable(true);
                if (resultActivity != null)
                {
                    messenger.PublishOnUIThread(new MainNavigateMessage(new ActivityDetailView(resultActivity, true)));
                }
            }));
            Exited?.Invoke(this, null);
        }

        private void HealthCheckTick(object state)
        {
            // One-shot: the timer is disposed whether or not the client connected.
            healthCheckTimer.Dispose();
            if (server.AcceptReceived)
            {
                return;
            }
            log.Error("Timeout waiting for SydenorAR process to connect.");
            // Stop kills the process, which in turn runs the exit handler that restores the main
            // window.
            Stop();
            messenger.PublishOnUIThread(NotificationMessage.Error(Sydenor.Translations.General.arProcessTimeoutError));
        }

        #region Server
        
        private async Task ServerReadAsync()
        {
            // AcceptClient returns without a client when the listener is stopped or accepting
            // fails; the Connected check below catches both.
            await server.AcceptClient();
            if (!server.Connected)
            {
                // Accept failed or no Unity client.
                return;
            }
            while (true)
            {
                var data = await server.Read();
                if (data == null)
                {
                    break;
                }
                // Each raw chunk is appended to the parser, and ParseAll yields the messages it
                // can form so far.
                messageParser.AddInput(data);
                foreach (var message in messageParser.ParseAll())
                {
                    // ReSharper disable once AccessToModifiedClosure
                    Task.Run(() => ProcessMessage(message));
                }
            }
            log.Debug("Client connection ended.");
        }

        private async void ProcessMessage(UnityMessage message)
        {
            if (message == null)
            {
                return;
            }
            if (log.IsDebugEnabled)
            {
                log.Debug($"Processing message: {message.Command}");
            }
            // The command name selects the handler; each data handler deserializes the payload and
            // quietly drops it when parsing fails or the user id is unknown.
            switch (message.Command)
            {
                case "connected":
                    await ProcessConnected();
                    break;
                case "set_slope":
                    ProcessSetSlope(message.Data);
                    break;
                case "set_power":
                    ProcessSetPower(message.Data);
                    break;
                case "set_environment":
                    ProcessSetEnvironment(message.Data);
                    break;
                case "quit":
                    Stop();
                    break;
                case "set_gear":
                    ProcessSetGear(message.Data);
                    break;
                default:
                    log.Error($"Unknown command: {message.Command}");
                    break;
            }
        }

        private async Task ProcessConnected()
        {
            // AR Data.
            var envData = environmentDataConverter.GetData();
            // Queued without waiting, while the route, splits and riders below are awaited one
            // after another.
            BeginSendData("set_environment", envData);

            // Route data.
            var routeDataFactory = new RouteDataFactory();
            var routeData = CreateRouteData(routeDataFactory);
            await SendDataAsync("set_route", routeData);

            // Route splits.
            var splitsData = routeDataFactory.CreateRouteSplitsData(route);
            await SendDataAsync("route_splits", splitsData);

            // Riders.
            foreach (var trainingUser in users.Values)
            {
                var addRiderData = CreateAddRider(trainingUser);
                await SendDataAsync("add_rider", addRiderData);
            }

            // The hook runs after all riders are added but before users start producing values.
            AfterConnected();
            
            // Event handlers are attached only now, so no update_rider is sent before the client
            // knows the riders.
            UsersStart();
        }

        private void ProcessSetSlope(string data)
        {
            var slopeData = DeserializeData<SetSlopeData>(data);
            if (slopeData == null)
            {
                return;
            }
            var trainingUser = GetTrainingUser(slopeData.ID);
            if (trainingUser == null)
            {
                return;
            }
            trainingUser.SetSlope(slopeData.Slope);
        }

        private void ProcessSetPower(string data)
        {
            var powerData = DeserializeData<SetPowerData>(data);
            if (powerData == null)
            {
                return;
            }
            var trainingUser = GetTrainingUser(powerData.ID);
            if (trainingUser == null)
            {
                return;
            }
            trainingUser.SetPower((int)powerData.power);
        }

        private void ProcessSetEnvironment(string data)
        {
            var environmentData = DeserializeData<EnvironmentData>(data);
            if (environmentData == null)
            {
                return;
            }
            environmentDataConverter.SetData(environmentData);
        }

        private void ProcessSetGear(string data)
        {
            var setGearData = DeserializeData<SetGearData>(data);
            if (setGearData == null)
            {
                return;
            }
            var trainingUser = GetTrainingUser(setGearData.ID);
            if (trainingUser == null)
            {
                return;
            }
            trainingUser.SetBikeGear(setGearData.gear);
        }

        private void UsersStart()
        {
            foreach (var trainingUser in users.Values)
            {
                // Handlers are attached on every call, so calling this again would register them
                // twice.
                trainingUser.ValueChanged += ARRouteTraining_ValueChanged;
                trainingUser.RemoteControlAction += ARRouteTraining_RemoteControlAction;
                trainingUser.Start();
            }
        }

        private void UsersStop()
        {
            foreach (var trainingUser in users.Values)
            {
                trainingUser.Stop();
            }
        }

        private dravivioTrainingARLocalUser GetTrainingUser(int id)
        {
            // Returns null and logs when the id is not a known training user, so callers can just
            // return.
            var trainingUser = users.GetValueOrDefault(id);
            if (trainingUser == null)
            {
                log.Error($"Unknown user {id}");
                return null;
            }
            return trainingUser;
        }

        #endregion

        #region Messages and Data

        [VisibleForTestOnly]
        protected internal static T DeserializeData<T>(string json) where T : class
        {
            try
            {
                // Any parse exception is logged and turned into null, which every message handler
                // checks for.
                return alroVel.IO.JsonHelper.LoadJsonFromString<T>(json);
            }
            catch (Exception ex)
            {
                log.Error($"Cannot deserialize data for: {typeof(T)}", ex);
            }
            return null;
        }

        [VisibleForTestOnly]
        protected internal static string SerializeData<T>(T data) where T : class
        {
            try
            {
                return alroVel.IO.JsonHelper.SaveJsonToString(data);
            }
            catch (Exception ex)
            {
                log.Error($"Cannot serialize data for: {typeof(T)}", ex);
            }
            // Null on failure; the message is then built with null data.
            return null;
        }

        protected async Task SendDataAsync<T>(string command, T data) where T : class
        {
            var json = SerializeData(data);
            await SendAsync(command, json);
        }

        protected async Task SendAsync(string command, string data)
        {
            var jsonMessage = UnityMessage.BuildMessage(command, data);
            await server.WriteAsync(jsonMessage);
        }

        protected void BeginSendData<T>(string command, T data) where T : class
        {
            var json = SerializeData(data);
            BeginSend(command, json);
        }

        protected void BeginSend(string command, string data)
        {
            var jsonMessage = UnityMessage.BuildMessage(command, data);
            // Fire-and-forget: the caller does not wait, and write errors are only logged inside
            // WriteAsync.
            Task.Run(() => server.WriteAsync(jsonMessage));
        }

        private void ARRouteTraining_ValueChanged(dravivioTrainingARLocalUser trainingUser, dravivioDeviceAttributeValue deviceValue)
        {
            // Condition not to spam "Write failed." log on disconnects.
            if (!server.Connected)
            {
                return;
            }
            // Each value change is sent as a single-sample update for that user's id, with the
            // device attribute as an integer type.
            var data = new UpdateRiderData
            {
                ID = trainingUser.User.Id,
                samples = new[]
                {
                    new Sample
                    {
                        timestamp = new TimeSpan(DateTime.UtcNow.ToFileTimeUtc()).TotalSeconds,
                        type = (int)deviceValue.Attribute,
                        value = deviceValue.Value
                    }
                }
            };
            BeginSendData("update_rider", data);
        }

        private void ARRouteTraining_RemoteControlAction(dravivioTrainingARLocalUser sender, alroVel.Device.RemoteControlActionType action)
        {
            // Condition not to spam "Write failed." log on disconnects.
            if (!server.Connected)
            {
                return;
            }
            // Maps the device library's action onto the shared protocol enum; unmapped actions are
            // logged and not sent.
            RemoteControlActionType sa;
            switch (action)
            {
                case alroVel.Device.RemoteControlActionType.Middle:
                    sa = RemoteControlActionType.Middle;
                    break;
                case alroVel.Device.RemoteControlActionType.Left:
                    sa = RemoteControlActionType.Left;
                    break;
                case alroVel.Device.RemoteControlActionType.Right:
                    sa = RemoteControlActionType.Right;
                    break;
                case alroVel.Device.RemoteControlActionType.LeftLong:
                    sa = RemoteControlActionType.LeftLong;
                    break;
                case alroVel.Device.RemoteControlActionType.RightLong:
                    sa = RemoteControlActionType.RightLong;
                    break;
                default:
                    log.Error($"Unknown remote control: {action}");
                    return;
            }
            var data = new RemoteControlData
            {
                action = (int)sa
            };
            BeginSendData("remote_control", data);
        }
        #endregion
    }
}
