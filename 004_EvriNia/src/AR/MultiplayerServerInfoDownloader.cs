/*
 * Fetches multiplayer server info for a route or an online race in the background, retrying a
 * lookup that returns null, and hands the result back later. A StartGet method launches the lookup
 * and stores its task, and GetResult awaits that task through MainProgressHelper. Only one lookup
 * is held at a time, and the logged-in user is captured once in the constructor.
 */
using System;
using System.Threading.Tasks;
using EvriNia.Container;
using EvriNia.Main;
using alroVel.AR;
using alroVel.User;

namespace EvriNia.AR
{
    [ContainerObject]
    internal class MultiplayerServerInfoDownloader
    {
        public MultiplayerServerInfoDownloader(dravivioARDataManager arDataManager, dravivioUsersManager usersManager)
        {
            this.arDataManager = arDataManager;
            user = usersManager.LoggedUser;
        }

        public void StartGetRoute(int id)
        {

            // Nothing starts without a logged-in user. A call is also ignored while a previous
            // task is stored, even if that task has already finished.
            if (user == null || task != null)
                return;

            task = Start(() => arDataManager.GetServerInfoForRoute(user, id));
        }

        public void StartGetOnlineRace(int id)
        {
            if (user == null || task != null)
                return;

            task = Start(() => arDataManager.GetServerInfoForOnlineRace(user, id));
        }

        public async Task<MultiplayerServerInfo> GetResult()
        {
            // Returns null when no lookup was started, for example because no user was logged in.
            if (task == null)
                return null;

            return await MainProgressHelper.WaitForTask(task, true);
        }

        private async Task<MultiplayerServerInfo> Start(Func<Task<MultiplayerServerInfo>> startAction)
        {
            int attempt = 0;
            while (attempt < MaxAttempts)
            {
                // Waits attempt × 1000 ms before a retry: no wait before the first try, 1 s before
                // the second and 2 s before the third.
                if (attempt > 0)
                    await Task.Delay(attempt * AttemptDelayCoefficient);

                MultiplayerServerInfo result = await startAction();
                if (result != null)
                    return result;

                attempt++;
            }

            // Clearing the field lets StartGetRoute or StartGetOnlineRace launch a new lookup
            // after all three tries returned null.
            task = null; //Try again from the beginning...
            return null;
        }

        private const int MaxAttempts = 3;
        private const int AttemptDelayCoefficient = 1000;

        private readonly dravivioARDataManager arDataManager;
        private readonly dravivioUser user;
        private Task<MultiplayerServerInfo> task;
    }
}
