/*
 * Fetches the multiplayer server from the API's /ar/mpserver method, optionally narrowed to a
 * route or an online race, and parses the "mpserver" field of the answer into an
 * ApiMultiplayerServerInfo. The synchronizer pairs the same operation, built with no user and no
 * ids, with a callback that copies each downloaded result into the info object it was given and
 * saves it.
 */
using alroVel.Api;
using alroVel.Synchronization;
using alroVel.User;
using Newtonsoft.Json.Linq;

namespace alroVel.AR
{
    /// <summary>
    /// The multiplayer server of a route's ride or of an online race (or, for neither, the general one).
    /// </summary>
    public class dravivioApiOperationGetMultiplayerServerInfo : dravivioApiOperation<ApiMultiplayerServerInfo>
    {
        private readonly int routeId;
        private readonly int onlineRaceId;

        public dravivioApiOperationGetMultiplayerServerInfo(dravivioUser loggedUser, int routeId = 0, int onlineRaceId = 0) : base(loggedUser)
        {
            this.routeId = routeId;
            this.onlineRaceId = onlineRaceId;
        }

        protected override string MethodUri
        {
            get { return "/ar/mpserver"; }
        }

        protected override void SetUpParameters()
        {
            // An id of zero or below, which is the constructor's default, sends no parameter;
            // giving both ids sends both.
            if (routeId > 0)
                parameters.Add(new QueryParameter("routeid", dravivioJsonConvertor.Format(routeId)));
            if (onlineRaceId > 0)
                parameters.Add(new QueryParameter("onlineraceid", dravivioJsonConvertor.Format(onlineRaceId)));
        }

        protected override ApiMultiplayerServerInfo ParseResult(JObject json)
        {
            return new ApiMultiplayerServerInfo { MPServer = json.GetString("mpserver") };
        }
    }

    public class ApiMultiplayerServerInfoSynchronizer : dravivioApiOperationSynchronizer<ApiMultiplayerServerInfo>
    {
        public ApiMultiplayerServerInfoSynchronizer(ApiMultiplayerServerInfo info)
            : base(info, () => new dravivioApiOperationGetMultiplayerServerInfo(null), downloaded =>
            {
                // The copy goes into the same instance the synchronizer was built with, so holders
                // of that object see the new server.
                info.Update(downloaded);
                info.SaveWithoutSynchronization();
            })
        {
        }
    }
}
