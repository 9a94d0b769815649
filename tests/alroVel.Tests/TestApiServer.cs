using System;
using System.Net.Http;
using System.Threading.Tasks;
using alroVel.Synchronization;
using alroVel.User;

namespace alroVel.Tests
{
    /// <summary>
    /// Starts the API server replacement on 127.0.0.1 for one test, with a fresh data dir, and points the backend at it.
    /// </summary>
    public sealed class TestApiServer : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the fresh data dir exists before
        /// the server starts.
        /// </summary>
        private readonly TestDataDir dataDir = new TestDataDir();

        public TestApiServer()
        {
            Server = new ApiServer.ApiServer().Start();
            // These URLs are static, so every test that uses this server must run in the shared
            // collection.
            dravivioApplicationBackendConfig.ApiUrl = Server.Url;
            dravivioApplicationBackendConfig.MyUrl = Server.Url;
        }

        public ApiServer.ApiServer Server { get; }

        public ApiServer.ApiStore Store => Server.Store;

        /// <summary>
        /// Signs the account in as the app does: the browser's sign-in page redirects to the app with a code,
        /// the users manager finishes the sign-in and synchronizes the user, who becomes the logged user.
        /// </summary>
        public async Task<dravivioUser> SignIn(dravivioUsersManager users, string account)
        {
            HttpResponseMessage page;
            // Redirects are not followed, so the Location header that carries the code can be
            // handed to the app.
            using (var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
            {
                page = await browser.GetAsync(Server.Url + "oauth/authorize?account=" + account + "&redirect_uri=" + Uri.EscapeDataString(Server.Url + "oauthrequest/appcallback"));
            }
            // The test goes on on its own thread, as the app does on its UI thread, not inside the user's synchronization event.
            var signedIn = new TaskCompletionSource<dravivioUser>(TaskCreationOptions.RunContinuationsAsynchronously);
            dravivioUser.dravivioUserAction success = u => signedIn.TrySetResult(u);
            EventHandler failed = (s, e) => signedIn.TrySetException(new InvalidOperationException("sign-in failed"));
            users.UserAuthenticationSuccess += success;
            users.UserAuthenticationFailed += failed;
            // Passes the redirect target just as the app's browser would report it.
            users.WebBrowserUrlChanged(page.Headers.Location);
            dravivioUser user = await signedIn.Task.WaitAsync(TimeSpan.FromSeconds(30));
            users.UserAuthenticationSuccess -= success;
            users.UserAuthenticationFailed -= failed;
            users.LoggedUser = user;
            return user;
        }

        /// <summary>
        /// Synchronizes the object (or waits for its running synchronization) and tells whether it succeeded.
        /// </summary>
        public static async Task<bool> Synchronize(dravivioISynchronizable syncObject, bool force = true)
        {
            var finished = new TaskCompletionSource<bool>();
            dravivioSynchronizableFinishAction done = (o, success) => finished.TrySetResult(success);
            // Subscribing before starting ensures a fast finish is not missed.
            syncObject.SynchronizationFinished += done;
            try
            {
                // A synchronization that is already running is not started again; only its finish
                // is awaited.
                if (!syncObject.SynchronizationRunning && !(force ? syncObject.ForceSynchronize() : syncObject.Synchronize()))
                    throw new InvalidOperationException("The synchronization did not start.");
                return await finished.Task.WaitAsync(TimeSpan.FromSeconds(30));
            }
            finally
            {
                syncObject.SynchronizationFinished -= done;
            }
        }

        public void Dispose()
        {
            Server.Dispose();
            dataDir.Dispose();
        }
    }
}
