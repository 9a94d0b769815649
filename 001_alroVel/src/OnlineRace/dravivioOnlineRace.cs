/*
 * Holds one online race as the client knows it and refreshes it in place from downloaded copies.
 * The race, its route when the ID is unchanged, and the riders already known stay the same
 * instances, and only their values change. Property-change notifications tell listeners which part
 * changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using alroVel.Route;

namespace alroVel.OnlineRace
{
    /// <summary>
    /// A race on a route at a set time; riders register to it and ride it together.
    /// </summary>
    public class dravivioOnlineRace : dravivioPropertyChangeNotificator
    {
        /// <summary>
        /// Starts empty and the setter turns null into an empty array, so lookups over the riders
        /// need no null check.
        /// </summary>
        private dravivioOnlineRider[] riders = new dravivioOnlineRider[0];

        public int Id { get; set; }

        public string Name { get; set; }

        /// <summary>Local time of the start.</summary>
        public DateTime StartTime { get; set; }

        public dravivioOnlineRaceStatus Status { get; set; }

        public dravivioRouteOverview Route { get; set; }

        public bool PasswordRequired { get; set; }

        public dravivioOnlineRaceDeviceFilter DeviceFilter { get; set; }

        public dravivioOnlineRider[] Riders
        {
            get { return riders; }
            set { riders = value ?? new dravivioOnlineRider[0]; }
        }

        public dravivioOnlineRider GetRiderById(int userId)
        {
            // The first rider with the user id, or null when the user is not in the race.
            return riders.FirstOrDefault(r => r.UserId == userId);
        }

        public bool IsRiderRegistered(int userId)
        {
            return GetRiderById(userId) != null;
        }

        public bool IsFinished()
        {
            return Status == dravivioOnlineRaceStatus.Finished;
        }

        public bool IsEnteringOrRunning()
        {
            return Status == dravivioOnlineRaceStatus.Entering || Status == dravivioOnlineRaceStatus.Running;
        }

        /// <summary>
        /// Takes the race as the server gives it now; the riders known keep their objects.
        /// </summary>
        public void Update(dravivioOnlineRace downloaded)
        {
            Name = downloaded.Name;
            StartTime = downloaded.StartTime;
            Status = downloaded.Status;
            PasswordRequired = downloaded.PasswordRequired;
            DeviceFilter = downloaded.DeviceFilter;
            // The route is replaced only when it is new or has another ID; the same ID is updated
            // in place, and a download without a route leaves the current one.
            if (downloaded.Route != null && (Route == null || Route.ID != downloaded.Route.ID))
            {
                Route = downloaded.Route;
                OnPropertyChanged(nameof(Route));
            }
            else if (downloaded.Route != null)
            {
                Route.Update(downloaded.Route);
            }
            UpdateRiders(downloaded.Riders);
            // The plain property assignments above raise nothing, so this single change named
            // after Update signals that the whole race was refreshed.
            OnPropertyChanged(nameof(Update));
        }

        /// <summary>
        /// Takes the riders' race data from the server.
        /// </summary>
        public void UpdateRiders(IEnumerable<dravivioOnlineRider> downloaded)
        {
            // GetRiderById still reads the old array, since Riders is assigned only after ToArray.
            // Example: known riders 5 and 7 and downloaded riders 7 and 9 give 7 updated in place,
            // 9 added as is and 5 dropped, in the downloaded order.
            Riders = downloaded.Select(d =>
            {
                var rider = GetRiderById(d.UserId);
                if (rider == null)
                    return d;
                rider.Update(d);
                return rider;
            }).ToArray();
            OnPropertyChanged(nameof(Riders));
        }
    }
}
