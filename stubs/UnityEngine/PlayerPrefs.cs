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
            Save();
        }

        public static string GetString(string key) { return GetString(key, string.Empty); }
        public static string GetString(string key, string defaultValue) { JToken t = Get(key, JTokenType.String); return t != null ? (string)t : defaultValue; }
        public static void SetString(string key, string value) { Set(key, new JValue(value)); }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { JToken t = Get(key, JTokenType.Integer); return t != null ? (int)t : defaultValue; }
        public static void SetInt(string key, int value) { Set(key, new JValue(value)); }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { JToken t = Get(key, JTokenType.Float); return t != null ? (float)t : defaultValue; }
        public static void SetFloat(string key, float value) { Set(key, new JValue((double)value)); }
        public static bool HasKey(string key) { return Data[key] != null; }
        public static void DeleteKey(string key) { if (Data.Remove(key)) Save(); }
        public static void DeleteAll() { Data.RemoveAll(); Save(); }

        public static void Save()
        {
            JObject data = Data;
            File.WriteAllText(s_path, data.ToString(Formatting.Indented));
        }

        internal static void ClearCache() { s_data = null; s_path = null; }
    }
}
