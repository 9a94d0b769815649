// Stand-in for Unity's runtime services: Application, Debug, Resources, AssetBundle, JsonUtility, Screen, QualitySettings, Physics, attributes.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class Application
    {
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static string persistentDataPath { get; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Sydenor", "SydenorAR");

        /// <summary>Raised by Quit(); the host ends its frame loop on it.</summary>
        public static event Action quitting;

        /// <summary>
        /// Only raises quitting; unlike Unity's Application.Quit, it does not itself end the
        /// program.
        /// </summary>
        public static void Quit() => quitting?.Invoke();
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine(message);
        public static void Break() { }
    }

    /// <summary>Loads the files of a "Resources" folder beside the program: text files as TextAsset, .png files as blank textures of their size.</summary>
    public static class Resources
    {
        public static Object Load(string path)
        {
            string dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path.Replace('\\', '/')) ?? "");
            string file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path.Replace('\\', '/')) + ".*").FirstOrDefault() : null;
            if (file == null)
                return null;
            if (file.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
            {
                var texture = new Texture2D(0, 0);
                texture.LoadImage(File.ReadAllBytes(file));
                return texture;
            }
            return new TextAsset(File.ReadAllText(file));
        }

        /// <summary>
        /// Takes the first file of that name whatever its kind and gives null when that is not a T,
        /// whereas Unity looks among the assets at the path for one of type T.
        /// </summary>
        public static T Load<T>(string path) where T : Object => Load(path) as T;

        public static void UnloadUnusedAssets() { }
    }

    public class AssetBundle : Object
    {
        /// <summary>
        /// Only checks that the file exists and keeps the path as the name; unlike Unity, nothing
        /// of the bundle is read.
        /// </summary>
        public static AssetBundle LoadFromFile(string path) => File.Exists(path) ? new AssetBundle { name = path } : null;
        public void Unload(bool unloadAllLoadedObjects) { }
    }

    /// <summary>JSON of public fields, as Unity writes and reads it.</summary>
    public static class JsonUtility
    {
        private class FieldsOnly : DefaultContractResolver
        {
            /// <summary>
            /// Only public instance fields are used here, so private fields marked SerializeField,
            /// which Unity's JsonUtility writes and reads, are left out.
            /// </summary>
            protected override System.Collections.Generic.List<MemberInfo> GetSerializableMembers(Type type) =>
                type.GetFields(BindingFlags.Instance | BindingFlags.Public).Cast<MemberInfo>().ToList();
        }

        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new FieldsOnly() };

        public static string ToJson(object obj) => JsonConvert.SerializeObject(obj, settings);
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, settings);
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        /// <summary>
        /// A fixed list of two sizes, not the display's own modes as in Unity.
        /// </summary>
        public static Resolution[] resolutions => new[] { new Resolution { width = 1280, height = 720 }, new Resolution { width = 1920, height = 1080 } };
        public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; }
    }

    public static class QualitySettings
    {
        private static int level;
        public static int maximumLODLevel { get; set; }
        public static int GetQualityLevel() => level;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => level = index;
    }

    /// <summary>No physics engine here: no ray hits anything.</summary>
    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo) { hitInfo = default(RaycastHit); return false; }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) => Raycast(origin, direction, out hitInfo);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray.origin, ray.direction, out hitInfo);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) => Raycast(ray.origin, ray.direction, out hitInfo);
    }

    public static class GL
    {
        public static bool invertCulling { get; set; }
        public static bool wireframe { get; set; }
    }

    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad }
    public enum RenderingPath { Forward, DeferredShading }
    public enum MeshTopology { Triangles }

    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute { public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { } }
    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Class)]
    public class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)]
    public class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute { public RequireComponent(Type type) { } }
}

namespace UnityEngine.Scripting
{
    public class PreserveAttribute : Attribute { }
}

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        public static void SetUserId(string userId) { }
    }
}

namespace UnityEngine
{
    public enum EventType { MouseDown, KeyDown, Repaint, Layout }

    public enum KeyCode { C, D, E, M, P, Escape, Keypad2, Keypad4, Keypad5, Keypad6, Keypad8, KeypadMinus, KeypadPlus }

    /// <summary>The immediate-mode GUI event being handled; no GUI runs here, so there is none.</summary>
    public class Event
    {
        public static Event current { get; private set; }
        public EventType type { get; set; }
        public KeyCode keyCode { get; set; }
        public Vector2 mousePosition { get; set; }
    }
}

namespace UnityEngine.Networking
{
    internal static class Networking
    {
    }
}
