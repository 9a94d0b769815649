// Stand-in for Unity's VideoPlayer and SceneManager: no video is decoded; the clock runs at the playback speed while playing.
using System;

namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void FrameReadyEventHandler(VideoPlayer source, long frameIdx);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        public event FrameReadyEventHandler frameReady;
        public event EventHandler prepareCompleted;
        public event EventHandler seekCompleted;
        public event ErrorEventHandler errorReceived;

        private double clock;
        public string url { get; set; }
        /// <summary>
        /// Raises seekCompleted at once, where Unity raises it when the seek finishes.
        /// </summary>
        public double time { get => clock; set { clock = value; seekCompleted?.Invoke(this); } }
        /// <summary>
        /// Fixed 30 frames per second, unlike Unity, which uses the clip's frame rate.
        /// </summary>
        public long frame => (long)(clock * 30);
        public float playbackSpeed { get; set; } = 1;
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public bool sendFrameReadyEvents { get; set; }
        public Texture texture => null;

        public void Prepare()
        {
            if (string.IsNullOrEmpty(url))
            {
                errorReceived?.Invoke(this, "No url");
                return;
            }
            isPrepared = true;
            prepareCompleted?.Invoke(this);
        }

        /// <summary>
        /// Unlike Unity, which prepares first, play before Prepare leaves it stopped.
        /// </summary>
        public void Play() => isPlaying = isPrepared;
        public void Pause() => isPlaying = false;
        public void Stop() { isPlaying = false; clock = 0; }

        private void Update()
        {
            if (!isPlaying)
                return;
            clock += Time.deltaTime * playbackSpeed;
            if (sendFrameReadyEvents)
                frameReady?.Invoke(this, frame);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
        public bool isLoaded { get; internal set; }
    }

    public class AsyncOperation : YieldInstruction { }

    /// <summary>No scene files here: loading a scene by name marks it loaded and raises sceneLoaded.</summary>
    public static class SceneManager
    {
        private static readonly System.Collections.Generic.HashSet<string> loaded = new System.Collections.Generic.HashSet<string>();

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;

        public static Scene GetSceneByName(string name) => new Scene { name = name, isLoaded = loaded.Contains(name) };

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            // Single mode unloads no other scene here, unlike Unity.
            loaded.Add(sceneName);
            sceneLoaded?.Invoke(GetSceneByName(sceneName), mode);
            return new AsyncOperation();
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            loaded.Remove(sceneName);
            sceneUnloaded?.Invoke(GetSceneByName(sceneName));
            return new AsyncOperation();
        }
    }
}
