/*
 * Keeps one online race's data current through the race manager, either on demand or in a
 * background loop. Refreshes are coalesced: a lock guards a single current task, a new
 * RefreshRaceAsync call starts only after the previous one completes, and every caller in between
 * receives that same task. Start launches a thread-pool loop that refreshes and then waits one
 * period, and Stop cancels that loop.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using alroVel.OnlineRace;
using EvriNia.Properties;

namespace EvriNia.OnlineRaces
{
        internal class OnlineRaceRefresher
        {
                readonly int raceId;
                readonly dravivioOnlineRaceManager manager;
                CancellationTokenSource startCancellation;

                /// <summary>
                /// Starting with a completed task means the first RefreshOnceAsync begins a real
                /// refresh, and WaitForRefreshAsync called before any refresh returns false at
                /// once.
                /// </summary>
                Task<bool> refreshTask = Task.FromResult(false);
                object refreshTaskLock = new object();

                public OnlineRaceRefresher(int raceId)
                {
                        this.raceId = raceId;
                        manager = IoC.Get<dravivioOnlineRaceManager>();
                }

                public Task<bool> RefreshOnceAsync()
                {
                        lock (refreshTaskLock)
                        {
                                if (refreshTask.IsCompleted)
                                        refreshTask = manager.RefreshRaceAsync(raceId);

                                return refreshTask;
                        }
                }

                /// <summary>
                /// Returns the current refresh without starting a new one, so callers either await
                /// an in-flight refresh or get the last finished result.
                /// </summary>
                public Task<bool> WaitForRefreshAsync()
                {
                        lock (refreshTaskLock)
                        {
                                return refreshTask;
                        }
                }

                public void Start(TimeSpan period)
                {
                        Stop();

                        if (startCancellation != null)
                                startCancellation.Cancel();
                        // Each loop gets its own token, so cancelling through Stop or a later
                        // Start ends only the loop that holds that token.
                        startCancellation = new CancellationTokenSource();

                        var ct = startCancellation.Token;

                        Task.Run(()=>RunPeriodically(period, ct));
                }

                public void Stop()
                {
                        if (startCancellation != null)
                                startCancellation.Cancel();

                        startCancellation = null;
                }

                public string GetDownloadError()
                {
                        return Sydenor.Translations.OnlineRaces.raceDownloadError +" "+ Properties.Resources.errInternetTryAgain;
                }

                /// <summary>
                /// Cancellation is noticed only during Task.Delay, which throws
                /// TaskCanceledException. A refresh that is already being awaited runs to
                /// completion before the loop ends.
                /// </summary>
                async Task RunPeriodically(TimeSpan period, CancellationToken ct)
                {
                        while (true)
                        {
                                try
                                {
                                        await RefreshOnceAsync();
                                        await Task.Delay(period, ct);
                                }
                                catch (TaskCanceledException)
                                {
                                        break;
                                }
                        }
                }


        }
}
