using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using alroVel.Synchronization;
using alroVel.User;

namespace alroVel.OnlineRace
{
    /// <summary>
    /// The online races of the user's list (synchronized with the server), the registration to them and the race
    /// data exchanged while one is ridden.
    /// </summary>
    public class dravivioOnlineRaceManager : dravivioSynchronizationObject
    {
        private readonly dravivioUser user;
        private dravivioOnlineRace[] races = new dravivioOnlineRace[0];

        public dravivioOnlineRaceManager(dravivioUser user)
        {
            this.user = user;
        }

        public dravivioOnlineRace[] OnlineRaces
        {
            get { return races; }
        }

        public override TimeSpan SynchronizationPeriod
        {
            get { return TimeSpan.FromMinutes(5); }
        }

        /// <summary>
        /// Forgets the races; the next synchronization lists them again.
        /// </summary>
        public void ClearCache()
        {
            races = new dravivioOnlineRace[0];
            ClearLastSynchronizationTimestamp();
        }

        /// <summary>
        /// Takes the races from the server; a race known keeps its object.
        /// </summary>
        public void Update(IEnumerable<dravivioOnlineRace> downloaded)
        {
            lock (this)
            {
                races = downloaded.Select(UpdateRace).ToArray();
            }
        }

        private dravivioOnlineRace UpdateRace(dravivioOnlineRace downloaded)
        {
            var race = races.FirstOrDefault(r => r.Id == downloaded.Id);
            if (race == null)
                return downloaded;
            race.Update(downloaded);
            return race;
        }

        public async Task RegisterToRace(int raceId, string password)
        {
            var op = new dravivioApiOperationOnlineRaceRegistration(user, raceId, true, password);
            await op.Start();
            op.ThrowExceptionIfError();
        }

        public async Task UnregisterFromRace(int raceId)
        {
            var op = new dravivioApiOperationOnlineRaceRegistration(user, raceId, false);
            await op.Start();
            op.ThrowExceptionIfError();
        }

        /// <summary>
        /// Downloads the race again (with its riders); false when the server could not give it.
        /// </summary>
        public async Task<bool> RefreshRaceAsync(int raceId)
        {
            var op = new dravivioApiOperationGetOnlineRace(user, raceId);
            await op.Start();
            if (!op.Success)
                return false;
            lock (this)
            {
                var race = UpdateRace(op.Result);
                if (!races.Contains(race))
                    races = races.Concat(new[] { race }).ToArray();
            }
            return true;
        }

        /// <summary>
        /// How much the server's clock is ahead of this computer's.
        /// </summary>
        public async Task<TimeSpan> GetServerTimeDiff()
        {
            DateTime sent = DateTime.UtcNow;
            var op = new dravivioApiOperationGetServerTime(user);
            await op.Start();
            op.ThrowExceptionIfError();
            DateTime received = DateTime.UtcNow;
            return op.Result - (sent + TimeSpan.FromTicks((received - sent).Ticks / 2));
        }

        /// <summary>
        /// Sends the user's race data (his rider of the race) and takes the other riders' data the server answers with.
        /// </summary>
        public async Task RefreshRidersData(dravivioOnlineRace race)
        {
            var rider = race.GetRiderById(user.Id);
            if (rider == null)
                throw new InvalidOperationException("The user does not ride the race " + race.Id);
            var op = new dravivioApiOperationPutOnlineRaceData(user, race.Id, rider);
            await op.Start();
            op.ThrowExceptionIfError();
            race.UpdateRiders(op.Result);
        }

        protected override void CreateSynchronizer()
        {
            _synchronizer = new dravivioApiOperationSynchronizer<List<dravivioOnlineRace>>(this, () => new dravivioApiOperationGetOnlineRaces(user), Update);
        }
    }
}
