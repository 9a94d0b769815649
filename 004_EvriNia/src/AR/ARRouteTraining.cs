/*
 * Route training session that extends the shared AR route-training base with an optional list of
 * virtual partners and a race flag. The route payload is built by RouteDataFactory using the
 * stored race flag. Once AfterConnected runs, each virtual partner is sent to the other side as
 * its own add-virtual-rider message.
 */
using alroVel;
using alroVel.AR;
using alroVel.OnlineRace;
using alroVel.Route;
using alroVel.Training.VirtualPartner;
using alroVel.User;
using log4net;
using System.Collections.Generic;
using System.Reflection;
using EvriNia.AR.Shared;
using EvriNia.AR.Shared.Data;
using EvriNia.Routes;

namespace EvriNia.AR
{
    public class ARRouteTraining : ARRouteTrainingBase
    {
        public ARRouteTraining(MultiplayerServerInfo serverInfo, dravivioUser mainUser, dravivioRoute route, 
            List<VirtualPartnerHolder> virtualPartners, VideoTypeSelection videoTypeSelection, bool race)
            : base(serverInfo, mainUser, route, videoTypeSelection)
        {
            this.virtualPartners = virtualPartners;
            this.race = race;
        }
        
        protected override SetRouteData CreateRouteData(RouteDataFactory routeDataFactory)
        {
            // Passes the race flag kept from the constructor, so the same route can be set up
            // either as a race or as plain training.
            return routeDataFactory.CreateRouteData(route, videoTypeSelection, race);
        }

        protected override void AfterConnected()
        {
            SendVirtualPartners();
        }

        private void SendVirtualPartners()
        {
            // A null or empty list sends nothing. The constructor stores the caller's list itself,
            // so it is read here at connect time.
            if (virtualPartners == null || virtualPartners.Count == 0)
                return;

            foreach (VirtualPartnerHolder virtualPartner in virtualPartners)
            {
                // One message per partner, in list order, each built from that partner's route
                // record and recorded activity.
                AddVirtualRiderData virtualRider = riderDataFactory.CreateVirtualRider(virtualPartner);
                BeginSendData(UnityMessage.AddVirtualRiderCommand, virtualRider);
            }
        }

        private readonly bool race;
        private readonly List<VirtualPartnerHolder> virtualPartners;

        private static readonly ILog log = dravivioLogger.GetLogger(MethodInfo.GetCurrentMethod());
    }
}
