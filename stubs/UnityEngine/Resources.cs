// Stand-in for the Unity engine: Resources and TextAsset, read from Assets/Resources next to the assemblies.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] _bytes;

        public TextAsset() : this(string.Empty) { }
        public TextAsset(string text) { _bytes = Encoding.UTF8.GetBytes(text ?? string.Empty); }
        internal TextAsset(byte[] bytes) { _bytes = bytes; }

        public string text { get { return Encoding.UTF8.GetString(_bytes).TrimStart('\uFEFF'); } }
        public override string ToString() { return text; }
    }

    /// <summary>
    /// Load(path) finds Assets/Resources/path.* (case-insensitive). Text files (.txt .json .csv
    /// .bytes ...) come back as TextAsset; a .json asked as a ScriptableObject type is read into a
    /// new instance of that type (JsonUtility rules). Engine art (Sprite, Texture2D, Material,
    /// GameObject prefab...) comes back as a blank placeholder named after the file, file or not.
    /// A TextAsset or ScriptableObject with no file is null. Same path and type give the same object.
    /// </summary>
    public static class Resources
    {
        static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();

        internal static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Assets", "Resources"); } }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            string dir = AssetFiles.ResolveDir(Root, Path.GetDirectoryName(path));
            string name = Path.GetFileName(path);
            var files = dir == null ? new List<string>() : Directory.GetFiles(dir)
                .Where(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase) && !f.EndsWith(".meta")).ToList();
            return AssetFiles.Load(files, name, systemTypeInstance ?? typeof(Object), s_cache);
        }

        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
        public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string dir = AssetFiles.ResolveDir(Root, path);
            if (dir == null) return new Object[0];
            return AssetFiles.LoadAll(Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal), systemTypeInstance, s_cache);
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }

        /// <summary>Loads at once; the request reports done on the next frame.</summary>
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var request = new ResourceRequest();
            request._asset = Load(path, type);
            EngineLoop.NextFrame(request.Complete);
            return request;
        }

        internal static void ClearCache() { s_cache.Clear(); }
    }

    /// <summary>How files under Assets/ become engine objects (shared by Resources and asset bundles).</summary>
    internal static class AssetFiles
    {
        static readonly string[] TextExtensions = { ".txt", ".json", ".csv", ".bytes", ".xml", ".html", ".htm", ".yaml", ".fnt" };

        internal static bool IsText(string file) { return TextExtensions.Contains(Path.GetExtension(file).ToLowerInvariant()); }

        /// <summary>The directory root/relative matched segment by segment ignoring case, or null.</summary>
        internal static string ResolveDir(string root, string relative)
        {
            string dir = root;
            if (!Directory.Exists(dir)) return null;
            if (string.IsNullOrEmpty(relative)) return dir;
            foreach (string part in relative.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                dir = Directory.GetDirectories(dir).FirstOrDefault(d => string.Equals(Path.GetFileName(d), part, StringComparison.OrdinalIgnoreCase));
                if (dir == null) return null;
            }
            return dir;
        }

        internal static Object[] LoadAll(IEnumerable<string> files, Type type, Dictionary<string, Object> cache)
        {
            var result = new List<Object>();
            foreach (string f in files)
            {
                if (f.EndsWith(".meta") || f.EndsWith(".unity")) continue;
                Object o = Load(new List<string> { f }, Path.GetFileNameWithoutExtension(f), type, cache, false);
                if (o != null && type.IsInstanceOfType(o)) result.Add(o);
            }
            return result.ToArray();
        }

        internal static Object Load(List<string> files, string name, Type type, Dictionary<string, Object> cache, bool placeholderWithoutFile = true)
        {
            string text = files.FirstOrDefault(IsText);
            string other = files.FirstOrDefault(f => !IsText(f));
            string key = ((text ?? other ?? name) + "|" + type.FullName).ToLowerInvariant();
            Object o;
            if (cache.TryGetValue(key, out o) && o != null) return o;
            o = Create(text, other, name, type, placeholderWithoutFile);
            if (o != null) cache[key] = o;
            return o;
        }

        static Object Create(string text, string other, string name, Type type, bool placeholderWithoutFile)
        {
            if (text != null)
            {
                if (type == typeof(AssetBundleManifest)) return AssetBundleManifest.FromJson(File.ReadAllText(text), name);
                if (type.IsAssignableFrom(typeof(TextAsset))) return new TextAsset(File.ReadAllBytes(text)) { name = name };
                if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract && Path.GetExtension(text).ToLowerInvariant() == ".json")
                {
                    ScriptableObject so = ScriptableObject.CreateInstance(type);
                    JsonUtility.FromJsonOverwrite(File.ReadAllText(text), so);
                    so.name = name;
                    return so;
                }
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type) || typeof(TextAsset).IsAssignableFrom(type)
                || typeof(AssetBundleManifest).IsAssignableFrom(type) || typeof(AssetBundle).IsAssignableFrom(type))
                return null;
            Type art = type;
            if (type.IsAbstract || type == typeof(Object))
            {
                art = other == null ? null : ArtType(other);
                if (art == null || !type.IsAssignableFrom(art)) return null;
            }
            // Unity's Resources.Load gives null when nothing exists at the path; here Load still
            // returns a blank art object, and only LoadAll, which passes false, drops such names.
            if (other == null && !placeholderWithoutFile) return null;
            return Placeholder(art, name);
        }

        static Type ArtType(string file)
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".prefab": return typeof(GameObject);
                case ".png": case ".jpg": case ".jpeg": case ".tga": case ".psd": return typeof(Texture2D);
                case ".mat": return typeof(Material);
                default: return null;
            }
        }

        internal static Object Placeholder(Type type, string name)
        {
            if (type == typeof(GameObject)) return GameObject.CreatePrefab(name);
            if (typeof(Component).IsAssignableFrom(type))
                return type.IsAbstract ? null : GameObject.CreatePrefab(name, type).GetComponent(type);
            if (type.IsAbstract) return null;
            Object o;
            try { o = (Object)Activator.CreateInstance(type, true); }
            catch (MissingMethodException) { return null; }
            o.name = name;
            return o;
        }
    }
}
