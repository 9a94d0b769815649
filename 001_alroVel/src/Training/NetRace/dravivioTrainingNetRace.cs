/*
 * Runs an online race as a training profile, with the server's start time moved onto the local
 * clock by subtracting a sync offset. When the local racer is added, the profile reconciles remote
 * racers and goes into warm-up or straight into the race, depending on the clock. On each progress
 * tick, once more than 5 seconds have passed since the last refresh, it copies the local racer's
 * latest values into its online rider record and starts a server refresh without awaiting it. A
 * later tick sees that the task has completed and reconciles remote members against the race's
 * rider list. When the training ends, the final status is sent once and is recorded in
 * endConfirmed. The code assumes that LocalMembers[0] is a dravivioTrainingProfileNetLocalRacer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using alroVel.Activity;
using alroVel.Api;
using alroVel.OnlineRace;
using alroVel.Route;
using alroVel.Training;
using alroVel.Training.Member;
using alroVel.Training.Profile;
using alroVel.User;

namespace alroVel.Training.NetRace
{
    /// <summary>
    /// AddMember rejects any member that doesn't implement this interface, because reconciliation
    /// matches members by their NetRider.
    /// </summary>
    public interface dravivioINetRaceTraininMember: dravivioITrainingProfileMember
    {
        dravivioOnlineRider NetRider { get;  }
    }

    public class dravivioTrainingNetRace : dravivioTrainingProfile
    {
        private dravivioOnlineRace _netrace;
        private dravivioOnlineRaceManager onlineRaceNamager;

        /// <summary>
        /// Remote racers currently shown; each one is added to or removed from both this list and
        /// the base member collection together.
        /// </summary>
        private List<dravivioTrainingProfileNetRacer> netRacers = new List<dravivioTrainingProfileNetRacer>();

        /// <summary>
        /// Refresh currently in flight, or null when there is none, so at most one server refresh
        /// runs at a time.
        /// </summary>
        private Task refreshTask;
        /// <summary>
        /// Set once the server accepts the final status or reports the local rider as finished; no
        /// code path clears it.
        /// </summary>
        private bool endConfirmed = false;
        private DateTime lastRefresh;

        private readonly DateTime _localStartTime;

        public dravivioTrainingNetRace(dravivioOnlineRaceManager manager, dravivioOnlineRace race,
            dravivioRoute route, TimeSpan syncTimeOffset)
            : base(route, true)
        {
            this.onlineRaceNamager = manager;
            this._netrace = race;
            // Example: with a server start of 10:00:00 and an offset of +2 s, the local start is
            // 09:59:58.
            this._localStartTime = _netrace.StartTime.Subtract(syncTimeOffset);
            
            // init the training clock - collect the time from which the race has started
            this.elapsedTime = RaceTime.TotalSeconds;

            // Setting this now delays the first server refresh until more than 5 seconds of
            // progress have passed.
            this.lastRefresh = DateTime.Now;
        }

        /// <summary>
        /// Fire-and-forget wrapper, so End returns without waiting for the server.
        /// </summary>
        private async void ConfirmEndAsync()
        {
            await ConfirmEnd();
        }

        public override bool End()
        {
            // The base result is returned as it is; the final status is sent only when the end has
            // not already been confirmed.
            var r = base.End();
            if (!endConfirmed)
            {
                ConfirmEndAsync();
            }
            return r;
        }

        public dravivioOnlineRace NetRace
        {
            get { return _netrace; }
        }

        public bool EndConfirmed
        {
            get { return endConfirmed; }
        }

        public async Task<bool> ConfirmEnd()
        {
            // The cast throws when the first local member is not the net local racer.
            var lm = (dravivioTrainingProfileNetLocalRacer)LocalMembers[0];
            var rider = lm.NetRider;
            // Status precedence: finished with the finish time, then DNF with the distance covered
            // if the training is finished, otherwise Registered.
            if (lm.InFinish)
            {
                rider.Status = dravivioOnlineRiderStatus.Finished;
                rider.RideTime = lm.FinishTime.TotalSeconds;
            }
            else if (IsFinished)
            {
                rider.Status = dravivioOnlineRiderStatus.DNF;
                rider.Distance = lm.Distance;
            }
            else
            {
                // - couln't be
                rider.Status = dravivioOnlineRiderStatus.Registered;
            }
            var opEndConfirm = new dravivioApiOperationPutOnlineRaceData(lm.User, _netrace.Id, rider);

            await opEndConfirm.Start();
            // The OR keeps an earlier success, so a failed repeat call cannot clear the flag.
            endConfirmed = endConfirmed || opEndConfirm.Success;

            return endConfirmed;
        }

        /// <summary>
        /// For each online rider: when it belongs to a local member, any remote racer that
        /// duplicates it is removed; otherwise a remote racer is created or refreshed. A second
        /// pass drops remote racers whose rider has left the list. Riders are matched with ==. Both
        /// loops run over array snapshots, so netRacers can change during iteration.
        /// </summary>
        private void RefreshNetMembers()
        {
            dravivioOnlineRider[] netRiders = _netrace.Riders.ToArray();
            dravivioTrainingProfileNetRacer[] netMembers = netRacers.ToArray();
            foreach (var r in netRiders)
            {
                // lm is allways (for now) there
                var lm = (dravivioTrainingProfileNetLocalRacer)LocalMembers.FirstOrDefault(l => ((dravivioTrainingProfileNetLocalRacer)l).NetRider == r);
                if (lm != null)
                {
                    // we wanna make sure we stop race even if we are not aware till now
                    if (r.Status == dravivioOnlineRiderStatus.Finished)
                    {
                        // Only the flag is set here; End is not called.
                        endConfirmed = true;
                    }
                    var rem = netMembers.FirstOrDefault(m => m.NetRider == r);
                    if (rem != null)
                    {
                        netRacers.Remove(rem);
                        RemoveMemeber(rem);
                    }
                }
                else
                {
                    var m = netMembers.FirstOrDefault(r2 => r2.NetRider == r);
                    if (m == null)
                    {
                        m = new dravivioTrainingProfileNetRacer(r, this);
                        netRacers.Add(m);
                        AddMember(m);
                    }
                    else
                    {
                        m.Refresh();
                    }
                }
            }

            // This pass checks the snapshot taken before the additions, so racers created in the
            // first loop are never examined.
            foreach (var m in netMembers)
            {
                if (!netRiders.Contains(m.NetRider))
                {
                    netRacers.Remove(m);
                    RemoveMemeber(m);
                }
            }
        }

        public DateTime LocalStartTime
        {
            get { return _localStartTime; }
        }

        private TimeSpan RaceTime
        {
            get
            {
                // Time since the local start, or zero while the start is still in the future.
                var rt = DateTime.Now.Subtract(_localStartTime);
                if (rt < TimeSpan.Zero) return TimeSpan.Zero;
                return rt;
            }
        }

        private bool RaceStarted
        {
            get
            {
                return DateTime.Now >= _localStartTime;
            }
        }

        /// <summary>
        /// NetRace cannot be started in classic Start() due to offsets
        /// </summary>
        public override bool Start()
        {
            // The race is started instead through base.Start, from AfterLocalMemberCheck and from
            // TrainingProgress, once the local start time has passed.
            return false;
        }

        public override bool StartWarmpUp()
        {
            // Warm-up is entered only through AfterLocalMemberCheck.
            return false;
        }

        public override bool AddMember(dravivioTrainingMember member)
        {
            if (!(member is dravivioINetRaceTraininMember))
            {
                throw new InvalidOperationException("net race training member has to implement dravivioINetRaceTraininMember interface");
            }
            if (!base.AddMember(member)) return false;

            // Adding the local racer is what triggers the first reconciliation and the choice
            // between warm-up and race.
            if (member is dravivioTrainingProfileNetLocalRacer)
            {
                RefreshNetMembers();
                AfterLocalMemberCheck();
            }
            return true;
        }

        private void AfterLocalMemberCheck()
        {
            // Before the local start time the profile goes into warm-up; at or after it, the race
            // starts directly.
            if (RaceStarted)
            {
                base.Start();
            }
            else
            {
                base.StartWarmpUp();
            }
        }

        protected override void TrainingProgress(double elapsedTimeDiff)
        {
            base.TrainingProgress(elapsedTimeDiff);
            
            // Moves from warm-up into the race on the first tick at or after the local start time.
            if (!IsStarted && RaceStarted)
            {
                base.Start();
            }

            // A completed refresh restarts the 5-second window and then reconciles members against
            // _netrace.Riders.
            if (refreshTask != null && refreshTask.IsCompleted)
            {
                refreshTask = null;
                this.lastRefresh = DateTime.Now;
                RefreshNetMembers();
            }
           
            var td = DateTime.Now.Subtract(lastRefresh).TotalSeconds;
            // Example: td = 3.2 returns at once and td = 5.4 goes on; a negative td, from the
            // clock moving back, also goes on to refresh.
            if (td >= 0 && td <= 5) return;

            if (refreshTask == null)
            {
                var lm = (dravivioTrainingProfileNetLocalRacer)LocalMembers[0];
                var rider = lm.NetRider;
                rider.Distance = lm.Distance;
                
                var cv = lm.GetLastActivityValueByAttribute(dravivioAttribute.Cadence);
                // Missing values are sent as 0, and every value is truncated to an int, e.g. a
                // speed of 27.9 becomes 27.
                rider.Cadence = (int)(cv != null ? cv.Value : 0);

                var hrv = lm.GetLastActivityValueByAttribute(dravivioAttribute.HeartRate);
                rider.HeartRate = (int)(hrv != null ? hrv.Value : 0);

                var pwv = lm.GetLastActivityValueByAttribute(dravivioAttribute.Power);
                rider.Power = (int)(pwv != null ? pwv.Value : 0);

                var spdv = lm.GetLastActivityValueByAttribute(dravivioAttribute.Speed);
                rider.Speed = (int)(spdv != null ? spdv.Value : 0);

                // Status precedence: finished with its finish time, running with the elapsed time,
                // DNF, or waiting with a ride time of zero.
                if (lm.InFinish)
                {
                    rider.Status = dravivioOnlineRiderStatus.Finished;
                    rider.RideTime = lm.FinishTime.TotalSeconds;
                }
                else if (IsStarted)
                {
                    rider.Status = dravivioOnlineRiderStatus.Running;
                    rider.RideTime = this.ElapsedTime;
                }
                else if(IsFinished)
                {
                    rider.Status = dravivioOnlineRiderStatus.DNF;
                }
                else
                {
                    rider.Status = dravivioOnlineRiderStatus.Waiting;
                    rider.RideTime = 0;
                }

                // The task is not awaited here; a later tick notices its completion.
                refreshTask = RefreshRidersData();
            }
        }

        public async Task RefreshRidersData()
        {
            try
            {
                // A race-finished error ends the training, which also sends the end confirmation
                // if it was not yet confirmed. Other API errors are swallowed, so a new refresh is
                // tried once the next window passes.
                await onlineRaceNamager.RefreshRidersData(_netrace);
            }
            catch (dravivioApiRaceFinishedException)
            {
                End();
            }
            catch (dravivioApiException)
            {
            }
        }
    }
}
