/*
 * Converts objects to and from JSON with Newtonsoft.Json, through strings, files or caller-owned
 * readers and writers. The file methods open the stream, hand it to the reader or writer method,
 * and close it afterwards. Saving null deletes the file, and LoadJsonFromFile returns default(T)
 * for a missing file, so saving null and loading back yields default(T).
 */
using Newtonsoft.Json;
using System.IO;

namespace alroVel.IO
{
    public static class JsonHelper
    {
        public static string SaveJsonToString(object obj)
        {
            if (obj == null)
            {
                return null;
            }
            return JsonConvert.SerializeObject(obj);
        }

        /// <summary>
        /// File.Delete does nothing when the file is already missing, so saving null to a fresh
        /// path does not throw.
        /// </summary>
        public static void SaveJsonToFile(this object obj, string file)
        {
            if (obj == null)
            {
                File.Delete(file);
                return;
            }
            using (TextWriter writer = new StreamWriter(file))
            {
                SaveJsonToWriter(obj, writer);
            }
        }

        public static void SaveJsonToWriter(object obj, TextWriter writer)
        {
            if (obj == null)
            {
                return;
            }
            JsonSerializer serializer = JsonSerializer.Create();
            serializer.Serialize(writer, obj);
        }

        public static T LoadJsonFromString<T>(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return default(T);
            }
            return JsonConvert.DeserializeObject<T>(json);
        }

        public static T LoadJsonFromFile<T>(string file)
        {
            if (!File.Exists(file))
            {
                return default(T);
            }
            using (TextReader reader = new StreamReader(file))
            {
                return LoadJsonFromReader<T>(reader);
            }
        }

        /// <summary>
        /// The JsonTextReader is not disposed here, so reader stays open and remains the caller's
        /// to close.
        /// </summary>
        public static T LoadJsonFromReader<T>(TextReader reader)
        {
            JsonSerializer serializer = JsonSerializer.Create();
            return serializer.Deserialize<T>(new JsonTextReader(reader));
        }
    }
}
