/*
 * Unity component that ties a route training to a multiplayer client. Update starts the client
 * once a route is loaded and the training is running, then polls it each frame. It ends the client
 * when the training is prepared again or finished. The Fill methods build outgoing messages from
 * the local real riders, and the Update methods apply incoming messages to the remote riders in
 * the training controller. Every few seconds, remote riders that have gone quiet are removed.
 */
using System;
using System.Linq;

using MPCommon;
using MPCommon.Messages;

using UnityEngine;

namespace Assets.Scripts.Network
{
    public class NetworkController : MonoBehaviour, IClientWorker
    {
        public RouteTrainingController trainingController;
        public UIContainer uIContainer;

        public int Port { get; set; } = 14325;

        private Client client;
        private ClientState lastClientState;
        /// <summary>
        /// Time of the last stale-rider sweep in Update; it is compared with UtcNow so a sweep runs
        /// once more than five seconds have passed.
        /// </summary>
        private DateTime lastDisconnectCheck = DateTime.UtcNow;

        public string IpAddress { get; set; }

        public string ClientAppId { get; set; }

        private void StartClient()
        {
            // Does nothing while a client exists or no address is set, so Update can call this
            // every frame until an address is given.
            if (client != null || string.IsNullOrEmpty(IpAddress)) 
                return;

            client = new Client(ClientAppId, this);
            client.StateChanged += Client_StateChanged;
            client.Start(IpAddress, Port);
        }

        public void EndClient()
        {
            if (client != null)
            {
                client.StateChanged -= Client_StateChanged;
                client.Stop();
                client = null;

                // Copying to an array lets removal change NetRiders during the loop; all remote
                // riders are dropped once the connection ends.
                var netRiders = trainingController.NetRiders.Values.ToArray();
                foreach (var netRider in netRiders)
                {
                    trainingController.RemoveNetRiderByUserID(netRider.UserID);
                }
            }
        }

        public void OnDestroy()
        {
            EndClient();
        }

        private void Client_StateChanged(object sender, ClientState e)
        {
            // Repeated reports of the same state are ignored, so each flash message appears once
            // per change.
            if (this.lastClientState != e)
            {
                this.lastClientState = e;
                switch (e)
                {
                    case ClientState.ServerRefusedOldClient:
                        // A deactivated GameObject gets no Update calls, so no new client is
                        // started for this unsupported version.
                        this.gameObject.SetActive(false);
                        this.uIContainer.flashMessage.ShowFlasMessage("This version is NOT supported in online mode, please update app.");
                        break;
                    case ClientState.ServerRefusedRiderAlreadyConnected:
                        this.uIContainer.flashMessage.ShowFlasMessage("Online mode failed - User on this device is already connected on another device !");
                        break;
                }
            }
        }

        private void Update()
        {
            // Without a route there is nothing to join, and RoomId reads Route.ID.
            if (this.trainingController == null || this.trainingController.Route == null)
                return;

            // With no client, one is started only while the training is neither auto-stopped,
            // prepared nor finished.
            if (client == null)
            {
                if (this.trainingController.AutoStopped)
                    return;

                if (this.trainingController.Training.IsPrepared)
                    return;

                if (this.trainingController.Training.IsFinished)
                    return;

                StartClient();

                return;
            }

            // Going back to prepared or finishing ends the session and clears remote riders; a
            // later frame starts a new client if the training runs again.
            if (this.trainingController.Training.IsPrepared)
            {
                EndClient();
                return;   
            }

            if (this.trainingController.Training.IsFinished)
            {
                EndClient();
                return;
            }

            client.Poll();

            // A negative gap means the system clock moved back; the sweep then runs at once and
            // resets the mark instead of waiting.
            var rideTimeFromLastCheck = DateTime.UtcNow.Subtract(lastDisconnectCheck).TotalSeconds;
            if (rideTimeFromLastCheck < 0 || rideTimeFromLastCheck > 5)
            {
                lastDisconnectCheck = DateTime.UtcNow;

                var netRiders = trainingController.NetRiders.Values.ToArray();
                foreach (var netRider in netRiders)
                {
                    // Remote riders whose LastUpdateAge is over 30 are removed by their ID.
                    if (netRider.LastUpdateAge > 30f)
                    {
                        trainingController.RemoveNetRider(netRider.ID);
                    }
                }
            }
        }

        /// <summary>
        /// The room key is the route's ID, so riders on the same route share a room;
        /// trainingController.Route must be set.
        /// </summary>
        public RoomId RoomId => new RoomId(RideKind.Route, this.trainingController.Route.ID);

        private MPCommon.Messages.MPColor GetMPColor(Color color)
        {
            // Each 0..1 channel is scaled to 0..255 and truncated: r = 0.5 gives 127.5, stored as
            // 127.
            return new MPCommon.Messages.MPColor((byte)(color.r * 255), (byte)(color.g * 255), (byte)(color.b * 255));
        }

        public void FillRidersInfo(RidersInfoMessage msg)
        {
            // One RiderInfo is built for each local real rider; race mode comes from the
            // controller and is the same for every entry.
            var realRiders = trainingController.RealRiders.Values.ToArray();
            foreach (var realRider in realRiders)
            {
                var riderInfo = new MPCommon.Messages.RiderInfo();
                riderInfo.Username = realRider.Name;
                riderInfo.Id = realRider.UserID;
                riderInfo.IsRace = trainingController.RaceMode;
                riderInfo.Gender = (realRider.Sex == Sex.Male ? MPCommon.Messages.RiderGender.Male : MPCommon.Messages.RiderGender.Female);
                riderInfo.Color = GetMPColor(realRider.Color);
                riderInfo.AvatarUrl = realRider.AvatarURL;
                riderInfo.Ftp = realRider.FTP;
                msg.Riders.Add(riderInfo);
            }
        }

        public void FillRidersRuntimeData(RidersRuntimeDataMessage msg)
        {
            var realRiders = trainingController.RealRiders.Values.ToArray();
            foreach (var realRider in realRiders)
            {
                var riderData = new RiderRuntimeData();
                riderData.Id = realRider.UserID;

                // A missing cadence is sent as NaN, while a missing power is sent as 0.
                var cadenceValid = false;
                var cadence = (float)realRider.GetCurrentValue(SampleType.Cadence, out cadenceValid);
                riderData.Cadence = cadenceValid ? cadence : float.NaN;

                var powerValid = false;
                var power = (float)realRider.GetCurrentValue(SampleType.Power, out powerValid);
                riderData.Power = powerValid ? power : 0;
                riderData.Distance = realRider.RouteDistance;
                riderData.Speed = realRider.Speed;

                // Status comes from the shared training, not from the rider, so every entry in one
                // message has the same status; prepared is checked first, then finished, then
                // paused.
                if (this.trainingController.Training.IsPrepared)
                {
                    riderData.Status = MPCommon.Messages.RiderStatus.Prepared;
                }
                else if (this.trainingController.Training.IsFinished)
                {
                    riderData.Status = MPCommon.Messages.RiderStatus.Finished;
                }
                else if (this.trainingController.Training.IsPaused)
                {
                    riderData.Status = MPCommon.Messages.RiderStatus.Paused;
                }
                else
                {
                    riderData.Status = MPCommon.Messages.RiderStatus.Running;
                }

                msg.RidersData.Add(riderData);
            }
        }

        public void UpdateRidersInfo(RidersInfoMessage msg)
        {
            // Known remote riders are updated. An unknown ID becomes a new RouteNetRider unless it
            // belongs to a local real rider, so a local rider never gets a remote copy.
            foreach (var riderInfo in msg.Riders)
            {
                var cNetRider = this.trainingController.GetNetRiderByUserID(riderInfo.Id);
                if (cNetRider != null)
                {
                    cNetRider.UpdateWithNetworkInfo(riderInfo);
                }
                else
                {
                    var cRealRider = this.trainingController.GetRealRiderByUserID(riderInfo.Id);
                    if (cRealRider == null)
                    {
                        cNetRider = new RouteNetRider(riderInfo.Id);
                        cNetRider.UpdateWithNetworkInfo(riderInfo);
                        this.trainingController.AddNetRider(cNetRider);
                    }
                }
            }
        }

        public void UpdateRidersRuntimeData(RidersRuntimeDataMessage msg, RidersInfoRequestMessage infoRequestMsg)
        {
            // A Disconnected status removes a known remote rider. For an unknown ID that is
            // neither local nor disconnected, the ID is added to infoRequestMsg, because remote
            // riders are only created from info data in UpdateRidersInfo.
            foreach (var riderData in msg.RidersData)
            {
                var cNetRider = this.trainingController.GetNetRiderByUserID(riderData.Id);
                if (cNetRider != null)
                {
                    if (riderData.Status == MPCommon.Messages.RiderStatus.Disconnected)
                    {
                        trainingController.RemoveNetRiderByUserID(riderData.Id);
                    }
                    else
                    {
                        cNetRider.UpdateWithNetworkData(riderData);
                    }
                }
                else
                {
                    var cRealRider = trainingController.GetRealRiderByUserID(riderData.Id);
                    if (cRealRider == null)
                    {
                        if (riderData.Status != MPCommon.Messages.RiderStatus.Disconnected)
                        {
                            infoRequestMsg.AddRiderId(riderData.Id);
                        }
                    }
                }
            }
        }
    }
}
