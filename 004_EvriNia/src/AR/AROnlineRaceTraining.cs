/*
 * AR session for an online race, built on the shared route training flow. It requires multiplayer
 * server info and a race that contains the main user as a rider. It supplies race-specific route
 * data and adds only the main user as an online rider.
 */
using System;
using System.Reflection;
using alroVel;
using alroVel.AR;
using alroVel.OnlineRace;
using alroVel.Route;
using alroVel.Training.AR;
using alroVel.User;
using log4net;
using EvriNia.AR.Shared.Data;
using EvriNia.Routes;

namespace EvriNia.AR
{
    public class AROnlineRaceTraining : ARRouteTrainingBase
    {
        private static readonly ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());
        
        private readonly dravivioOnlineRace onlineRace;
        private readonly dravivioOnlineRider mainUserRider;

        public AROnlineRaceTraining(
            MultiplayerServerInfo serverInfo,
            dravivioUser mainUser,
            dravivioOnlineRace onlineRace,
            dravivioRoute route,
            VideoTypeSelection videoTypeSelection)
            : base(serverInfo, mainUser, route, videoTypeSelection)
        {
            // Checked here because the base class accepts null server info, but an online race
            // needs it.
            if (serverInfo == null)
            {
                throw new ArgumentNullException(nameof(serverInfo));
            }
            this.onlineRace = onlineRace;
            // Looks the main user up among the race riders by id; the constructor fails if the
            // user is not in the race.
            mainUserRider = onlineRace.GetRiderById(mainUser.Id);
            if (mainUserRider == null)
            {
                throw new ArgumentException($"{nameof(onlineRace)} has no main rider");
            }
        }

        protected override SetRouteData CreateRouteData(RouteDataFactory routeDataFactory)
        {
            return routeDataFactory.CreateOnlineRaceRouteData(onlineRace, route, videoTypeSelection);
        }

        protected override AddRiderData CreateAddRider(dravivioTrainingARLocalUser trainingUser)
        {
            // Only the main local user may be added as a rider in an online race.
            if (trainingUser != mainUser)
            {
                throw new ArgumentException("OnlineRace cannot have real partners.");
            }
            return riderDataFactory.CreateOnlineRider(trainingUser, mainUserRider);
        }
    }
}
