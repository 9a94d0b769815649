using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using alroVel.IO;
using alroVel.Route;
using alroVel.User;
using log4net;

namespace alroVel.AR
{
    /// <summary>
    /// What the 3D rides need besides the route: the routes' AR files (kept in the data dir) and the multiplayer
    /// server of a ride.
    /// </summary>
    public class dravivioARDataManager
    {
        private static readonly ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());
        private static readonly HttpClient httpClient = new HttpClient();

        private readonly dravivioARDataFileStorage storage;
        private readonly Dictionary<string, Task<string>> downloads = new Dictionary<string, Task<string>>();

        public dravivioARDataManager()
        {
            ServerInfo = new ApiMultiplayerServerInfo();
            storage = new dravivioARDataFileStorage(ServerInfo);
            storage.LoadFromStorage();
        }

        /// <summary>
        /// The last multiplayer server the server named (kept in the data dir).
        /// </summary>
        public ApiMultiplayerServerInfo ServerInfo { get; private set; }

        public Task<MultiplayerServerInfo> GetServerInfoForRoute(dravivioUser user, int routeId)
        {
            return GetServerInfo(new dravivioApiOperationGetMultiplayerServerInfo(user, routeId: routeId));
        }

        public Task<MultiplayerServerInfo> GetServerInfoForOnlineRace(dravivioUser user, int onlineRaceId)
        {
            return GetServerInfo(new dravivioApiOperationGetMultiplayerServerInfo(user, onlineRaceId: onlineRaceId));
        }

        /// <summary>The server's answer, or null when there is none.</summary>
        private async Task<MultiplayerServerInfo> GetServerInfo(dravivioApiOperationGetMultiplayerServerInfo op)
        {
            await op.Start();
            if (!op.Success)
                return null;
            ServerInfo.Update(op.Result);
            ServerInfo.SaveWithoutSynchronization();
            return new MultiplayerServerInfo(op.Result.MPServer);
        }

        /// <summary>
        /// The path of the route's AR file when it is downloaded, else null.
        /// </summary>
        public string GetARFile(dravivioRouteOverview route)
        {
            if (!route.IsAR)
                return null;
            var file = GetARFileInfo(route);
            return file.Exists ? file.FullName : null;
        }

        /// <summary>
        /// The path of the route's AR file, downloaded first when it is not here (the route's AR file of another
        /// address is another file); null when it cannot be had.
        /// </summary>
        public Task<string> GetOrDownloadARFileAsync(dravivioRouteOverview route)
        {
            if (!route.IsAR)
                return Task.FromResult<string>(null);
            var file = GetARFileInfo(route);
            lock (downloads)
            {
                if (file.Exists)
                    return Task.FromResult(file.FullName);
                if (!downloads.TryGetValue(file.FullName, out Task<string> download))
                {
                    download = Download(route.ARFileUrl, file);
                    downloads[file.FullName] = download;
                }
                return download;
            }
        }

        private async Task<string> Download(string url, FileInfo file)
        {
            string part = file.FullName + ".part";
            await Task.Yield();
            try
            {
                byte[] data = await httpClient.GetByteArrayAsync(url).ConfigureAwait(false);
                File.WriteAllBytes(part, data);
                File.Move(part, file.FullName, true);
                return file.FullName;
            }
            catch (Exception e)
            {
                log.Warn("AR file download failed: " + url, e);
                return null;
            }
            finally
            {
                lock (downloads)
                {
                    downloads.Remove(file.FullName);
                }
            }
        }

        private static FileInfo GetARFileInfo(dravivioRouteOverview route)
        {
            string name = Path.GetFileName(new Uri(route.ARFileUrl).AbsolutePath);
            return dravivioApplicationBackend.CreateDataSubdir("AR").CreateFileInfo(route.ID + "_" + name);
        }
    }
}
