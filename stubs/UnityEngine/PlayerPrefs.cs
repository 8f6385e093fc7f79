// Stand-in for the Unity engine: PlayerPrefs kept in playerprefs.json in Application.persistentDataPath.
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    /// <summary>Loaded lazily and again whenever persistentDataPath changes; every change is written through.</summary>
    public static class PlayerPrefs
    {
        static JObject s_data;
        static string s_path;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }

        static JObject Data
        {
            get
            {
                string path = FilePath;
                if (s_data == null || path != s_path)
                {
                    s_path = path;
                    s_data = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
                }
                return s_data;
            }
        }

        static JToken Get(string key, JTokenType type)
        {
            JToken t;
            return Data.TryGetValue(key, out t) && t.Type == type ? t : null;
        }

        static void Set(string key, JToken value)
        {
            Data[key] = value;
            // Each set writes the whole file at once in this stub, whereas Unity keeps changes in
            // memory until Save is called or the application quits.
            Save();
        }

        public static string GetString(string key) { return GetString(key, string.Empty); }
        public static string GetString(string key, string defaultValue) { JToken t = Get(key, JTokenType.String); return t != null ? (string)t : defaultValue; }
        public static void SetString(string key, string value) { Set(key, new JValue(value)); }
        public static bool HasKey(string key) { return Data[key] != null; }

        public static void Save()
        {
            JObject data = Data;
            File.WriteAllText(s_path, data.ToString(Formatting.Indented));
        }

        internal static void ClearCache() { s_data = null; s_path = null; }
    }
}
