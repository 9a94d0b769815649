using System;
using System.Collections;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Loads avatars and route video metadata from a url or a local file, for coroutines.
/// </summary>
public static class DownloadManager
{
    /// <summary>
    /// One client is shared by every load.
    /// </summary>
    private static readonly HttpClient client = new HttpClient();

    // avatars are only known by the urls the desktop sends with the riders
    public static string GetAvatarUrl(int userId)
    {
        return null;
    }

    public static IEnumerator LoadAvatarCoroutine(string url, Action<Texture2D, string> callback, int retries)
    {
        byte[] data = null;
        string error = null;
        // Load hands its results to this lambda; the locals are set once the nested coroutine
        // finishes.
        yield return Load(url, retries, (d, e) => { data = d; error = e; });
        Texture2D texture = null;
        if (data != null)
        {
            texture = new Texture2D(1, 1);
            // LoadImage resizes the 1x1 texture to the decoded image size.
            texture.LoadImage(data);
        }
        callback(texture, error);
    }

    // the video's metadata lies beside it, as json
    public static IEnumerator LoadRouteVideoInfoCoroutine(string videoUrl, Action<RouteVideoInfo, string> callback, int retries)
    {
        byte[] data = null;
        string error = null;
        // For example "rides/route1.mp4" is looked up as "rides/route1.json".
        yield return Load(Path.ChangeExtension(videoUrl, ".json"), retries, (d, e) => { data = d; error = e; });
        RouteVideoInfo info = null;
        if (data != null)
        {
            try
            {
                info = JsonUtility.FromJson<RouteVideoInfo>(System.Text.Encoding.UTF8.GetString(data));
            }
            catch (Exception ex)
            {
                // A parse failure is reported as the error, with info left null.
                error = ex.Message;
            }
        }
        callback(info, error);
    }

    private static IEnumerator Load(string url, int retries, Action<byte[], string> done)
    {
        if (string.IsNullOrEmpty(url))
        {
            done(null, "No url");
            yield break;
        }
        for (int attempt = 0; ; attempt++)
        {
            // Anything not starting with "http" (case-insensitive, so "https" too) is read as a
            // local file on a worker thread.
            Task<byte[]> task = url.StartsWith("http", StringComparison.OrdinalIgnoreCase)
                ? client.GetByteArrayAsync(url)
                : Task.Run(() => File.ReadAllBytes(url));
            // Polls once per frame so the main thread is never blocked.
            while (!task.IsCompleted)
                yield return null;
            if (task.Status == TaskStatus.RanToCompletion)
            {
                done(task.Result, null);
                yield break;
            }
            // retries counts extra attempts: retries = 2 allows up to 3 tries, with no pause
            // between them.
            if (attempt >= retries)
            {
                // A cancelled task carries no exception, hence the fixed message.
                done(null, task.Exception != null ? task.Exception.GetBaseException().Message : "Request cancelled");
                yield break;
            }
        }
    }
}
