// Stands in for the Sydenor API server: answers the backend's dravivioApiOperation* calls on 127.0.0.1
// from an ApiStore, checks each request's OAuth 1.0 signature (HMAC-SHA1) and answers errors as
// {"code", "key", "message"} with an HTTP error status.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ApiServer
{
    /// <summary>An error answer: HTTP status, API error code and message.</summary>
    public class ApiError : Exception
    {
        public int Status { get; }
        public int Code { get; }
        public string Key { get; }

        public ApiError(int status, int code, string key, string message) : base(message)
        {
            Status = status;
            Code = code;
            Key = key;
        }

        public static ApiError NotFound(int code, string what) => new ApiError(404, code, "not_found", what + " not found.");
        public static ApiError Invalid(int code, string message) => new ApiError(400, code, "invalid", message);
    }

    /// <summary>One call: its parameters (query and form body) and the account whose token signed it.</summary>
    public class ApiRequest
    {
        public string Method;
        public string Path;
        public Dictionary<string, string> Params = new Dictionary<string, string>();
        public JObject Account;
        public ApiServer Server;
        /// <summary>Set by a browser page to answer with a redirect.</summary>
        public string RedirectTo;

        public string this[string name] => Params.TryGetValue(name, out var v) ? v : null;
        public int UserId => (int)Account["userid"];

        public string Require(string name) => this[name] ?? throw ApiError.Invalid(4000, "Missing parameter " + name + ".");
        public int RequireInt(string name) => int.TryParse(Require(name), out int v) ? v : throw ApiError.Invalid(4000, "Bad parameter " + name + ".");
    }

    public class ApiServer : IDisposable
    {
        /// <summary>The OAuth consumer of the desktop app.</summary>
        public const string ConsumerKey = "sydenor-desktop";
        public const string ConsumerSecret = "sydenor-desktop-secret";

        /// <summary>What an endpoint needs: nothing (a browser page), the app's signature, or a user's token too.</summary>
        public enum Auth { None, Consumer, Token }

        readonly Dictionary<string, (Func<ApiRequest, JToken> handler, Auth auth)> routes =
            new Dictionary<string, (Func<ApiRequest, JToken>, Auth)>();
        HttpListener listener;

        public ApiStore Store { get; }
        /// <summary>Base address, e.g. http://127.0.0.1:5123/ (the backend's ApiUrl).</summary>
        public Uri Url { get; private set; }

        public ApiServer(string dataDir = null)
        {
            Store = new ApiStore(dataDir ?? Path.Combine(AppContext.BaseDirectory, "ApiServerData"));
            UserEndpoints.Map(this);
            WorkoutEndpoints.Map(this);
            TrainerEndpoints.Map(this);
            RouteEndpoints.Map(this);
            ChallengeEndpoints.Map(this);
            DashboardEndpoints.Map(this);
            ActivityEndpoints.Map(this);
            RideEndpoints.Map(this);
        }

        /// <summary>Adds an endpoint; by default it needs a request signed with a valid user token.</summary>
        public void Map(string method, string path, Func<ApiRequest, JToken> handler, Auth auth = Auth.Token)
        {
            routes[method + " " + path.Trim('/')] = (handler, auth);
        }

        /// <summary>Starts listening on 127.0.0.1; port 0 takes a free port.</summary>
        public ApiServer Start(int port = 0)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Url = new Uri($"http://127.0.0.1:{port}/");
            listener = new HttpListener();
            listener.Prefixes.Add(Url.ToString());
            listener.Start();
            Task.Run(Loop);
            return this;
        }

        async Task Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Handle(ctx));
            }
        }

        void Handle(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            var res = ctx.Response;
            int status = 200;
            JToken body;
            try
            {
                var call = new ApiRequest { Method = req.HttpMethod, Path = req.Url.AbsolutePath.Trim('/'), Server = this };
                if (call.Method == "GET" && call.Path.StartsWith(FilesPath, StringComparison.Ordinal))
                {
                    SendFile(req, res, Path.Combine(Store.DataDir, Path.GetFileName(call.Path)));
                    return;
                }
                Collect(req.QueryString, call.Params);
                if (req.HasEntityBody)
                {
                    string text;
                    using (var reader = new StreamReader(req.InputStream, Encoding.UTF8)) text = reader.ReadToEnd();
                    Collect(HttpUtility.ParseQueryString(text), call.Params);
                }
                if (!routes.TryGetValue(call.Method + " " + call.Path, out var route))
                    throw new ApiError(404, 404, "unknown_method", "Unknown method " + call.Method + " " + call.Path + ".");
                if (route.auth != Auth.None)
                    call.Account = CheckSignature(req, call, route.auth == Auth.Token);
                lock (Store.Lock) body = route.handler(call) ?? JValue.CreateNull();
                if (call.RedirectTo != null)
                {
                    res.Redirect(call.RedirectTo);
                    res.Close();
                    return;
                }
            }
            catch (ApiError e)
            {
                status = e.Status;
                body = new JObject { ["code"] = e.Code, ["key"] = e.Key, ["message"] = e.Message };
            }
            catch (Exception e)
            {
                status = 500;
                body = new JObject { ["code"] = 500, ["key"] = "server_error", ["message"] = e.Message };
            }
            byte[] bytes = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
            res.StatusCode = status;
            res.ContentType = "application/json; charset=utf-8";
            res.ContentLength64 = bytes.Length;
            res.OutputStream.Write(bytes, 0, bytes.Length);
            res.Close();
        }

        /// <summary>The address of a file of the data dir (a route's video), served as it is, from a byte on when asked for a range.</summary>
        public string FileUrl(string name) => name == null ? null : Url + FilesPath + Uri.EscapeDataString(name);

        const string FilesPath = "files/";

        static void SendFile(HttpListenerRequest req, HttpListenerResponse res, string file)
        {
            if (!File.Exists(file))
            {
                res.StatusCode = 404;
                res.Close();
                return;
            }
            using (var stream = File.OpenRead(file))
            {
                long from = 0;
                string range = req.Headers["Range"];
                if (range != null && range.StartsWith("bytes=", StringComparison.Ordinal) && long.TryParse(range.Substring(6).TrimEnd('-'), out from) && from < stream.Length)
                {
                    res.StatusCode = 206;
                    res.AddHeader("Content-Range", $"bytes {from}-{stream.Length - 1}/{stream.Length}");
                }
                else
                    from = 0;
                stream.Position = from;
                res.ContentType = "application/octet-stream";
                res.ContentLength64 = stream.Length - from;
                try
                {
                    stream.CopyTo(res.OutputStream);
                    res.Close();
                }
                catch (Exception)
                {
                    res.Abort();
                }
            }
        }

        static void Collect(NameValueCollection values, Dictionary<string, string> into)
        {
            foreach (string key in values.AllKeys)
                if (key != null) into[key] = values[key];
        }

        /// <summary>
        /// Checks the OAuth 1.0 HMAC-SHA1 signature of the request (RFC 5849) and returns the account of its token.
        /// An unsigned endpoint (sign-in) needs only the consumer's signature.
        /// </summary>
        JObject CheckSignature(HttpListenerRequest req, ApiRequest call, bool needsToken)
        {
            var oauth = new Dictionary<string, string>();
            string header = req.Headers["Authorization"] ?? "";
            if (header.StartsWith("OAuth ", StringComparison.Ordinal))
            {
                foreach (string part in header.Substring(6).Split(','))
                {
                    int eq = part.IndexOf('=');
                    if (eq > 0) oauth[part.Substring(0, eq).Trim()] = Uri.UnescapeDataString(part.Substring(eq + 1).Trim().Trim('"'));
                }
            }
            if (!oauth.TryGetValue("oauth_signature", out string signature) || oauth.GetValueOrDefault("oauth_consumer_key") != ConsumerKey)
                throw new ApiError(401, 4011, "oauth_failed", "Missing or unknown OAuth consumer.");

            JObject account = null;
            string tokenSecret = "";
            if (oauth.TryGetValue("oauth_token", out string token))
            {
                if (!Store.Tokens.TryGetValue(token, out var t) || (account = Store.Account(t.userId)) == null)
                    throw new ApiError(401, 4012, "oauth_failed", "Unknown or revoked token.");
                tokenSecret = t.secret;
            }
            else if (needsToken)
                throw new ApiError(401, 4012, "oauth_failed", "Missing token.");

            var all = call.Params.Concat(oauth.Where(kv => kv.Key != "oauth_signature"));
            string normalized = string.Join("&", all.Select(kv => (k: Uri.EscapeDataString(kv.Key), v: Uri.EscapeDataString(kv.Value)))
                .OrderBy(p => p.k, StringComparer.Ordinal).ThenBy(p => p.v, StringComparer.Ordinal).Select(p => p.k + "=" + p.v));
            string baseString = req.HttpMethod.ToUpperInvariant() + "&" + Uri.EscapeDataString(Url.GetLeftPart(UriPartial.Authority) + "/" + call.Path) + "&" + Uri.EscapeDataString(normalized);
            using (var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(Uri.EscapeDataString(ConsumerSecret) + "&" + Uri.EscapeDataString(tokenSecret))))
            {
                if (Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(baseString))) != signature)
                    throw new ApiError(401, 4013, "oauth_failed", "Invalid signature.");
            }
            return account;
        }

        public void Dispose()
        {
            if (listener == null) return;
            listener.Close();
            listener = null;
        }
    }
}
