// Stand-in for the Unity engine: AssetBundle (a folder Assets/AssetBundles/<bundle>), AssetBundleManifest, Hash128 and WWW.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    /// <summary>
    /// An opened bundle folder. Its files load like Resources (json as a ScriptableObject of the asked
    /// type, text as TextAsset, art as placeholders; the manifest bundle's "AssetBundleManifest.json"
    /// as the AssetBundleManifest). A bundle can be loaded once until it is unloaded.
    /// </summary>
    public class AssetBundle : Object
    {
        static readonly HashSet<string> s_loaded = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        readonly string _folder;
        readonly Dictionary<string, Object> _cache = new Dictionary<string, Object>();
        bool _unloaded;

        AssetBundle(string folder)
        {
            _folder = folder;
            name = Path.GetFileName(folder.TrimEnd('/', '\\'));
        }

        internal static AssetBundle Open(string folder)
        {
            if (!Directory.Exists(folder)) return null;
            AssetBundle bundle = new AssetBundle(folder);
            if (!s_loaded.Add(bundle.name))
            {
                Debug.LogError("The AssetBundle '" + bundle.name + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            return bundle;
        }

        internal static void ResetLoaded() { s_loaded.Clear(); }

        IEnumerable<string> Files
        {
            get
            {
                return Directory.GetFiles(_folder, "*", SearchOption.AllDirectories)
                    .Where(f => !f.EndsWith(".meta")).OrderBy(f => f, StringComparer.Ordinal);
            }
        }

        public Object LoadAsset(string name, Type type)
        {
            if (_unloaded) return null;
            string wanted = Path.GetFileNameWithoutExtension(name);
            var files = Files.Where(f => string.Equals(Path.GetFileNameWithoutExtension(f), wanted, StringComparison.OrdinalIgnoreCase) && !f.EndsWith(".unity")).ToList();
            return AssetFiles.Load(files, wanted, type ?? typeof(Object), _cache);
        }

        public T[] LoadAllAssets<T>() where T : Object { return LoadAllAssets(typeof(T)).Cast<T>().ToArray(); }
        public Object[] LoadAllAssets(Type type)
        {
            return _unloaded ? new Object[0] : AssetFiles.LoadAll(Files, type ?? typeof(Object), _cache);
        }

        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            return AssetBundleRequest.Create(LoadAsset(name, type));
        }

        public AssetBundleRequest LoadAllAssetsAsync(Type type)
        {
            // Only the first asset is kept in the request; Unity's AssetBundleRequest also hands
            // back every loaded asset through allAssets, which this stub lacks.
            return AssetBundleRequest.Create(LoadAllAssets(type).FirstOrDefault());
        }

        /// <summary>Frees the bundle; with true the objects loaded from it are destroyed too.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (_unloaded) return;
            _unloaded = true;
            s_loaded.Remove(name);
            if (unloadAllLoadedObjects)
                foreach (Object o in _cache.Values) DestroyImmediate(o);
            _cache.Clear();
        }
    }

    /// <summary>Done on the next frame.</summary>
    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; private set; }

        internal static AssetBundleRequest Create(Object asset)
        {
            var r = new AssetBundleRequest { asset = asset };
            EngineLoop.NextFrame(r.Complete);
            return r;
        }
    }

    /// <summary>Read from JSON: { "bundleName": { "hash": "...", "dependencies": ["other", ...] }, ... }.</summary>
    public class AssetBundleManifest : Object
    {
        readonly Dictionary<string, KeyValuePair<string, string[]>> _bundles = new Dictionary<string, KeyValuePair<string, string[]>>();

        internal static AssetBundleManifest FromJson(string json, string name)
        {
            var m = new AssetBundleManifest { name = name };
            foreach (var p in JObject.Parse(json).Properties())
            {
                JObject entry = p.Value as JObject;
                string hash = entry != null ? (string)entry["hash"] : null;
                JArray deps = entry != null ? entry["dependencies"] as JArray : null;
                m._bundles[p.Name] = new KeyValuePair<string, string[]>(hash, deps == null ? new string[0] : deps.Select(d => (string)d).ToArray());
            }
            return m;
        }

        public string[] GetAllAssetBundlesWithVariant() { return _bundles.Keys.Where(k => k.Contains(".")).ToArray(); }

        public string[] GetAllDependencies(string assetBundleName)
        {
            KeyValuePair<string, string[]> e;
            // Gives only the names listed for this bundle, without following their own
            // dependencies; Unity's GetAllDependencies returns direct and indirect dependencies
            // alike.
            return _bundles.TryGetValue(assetBundleName, out e) ? (string[])e.Value.Clone() : new string[0];
        }

        public Hash128 GetAssetBundleHash(string assetBundleName)
        {
            KeyValuePair<string, string[]> e;
            return _bundles.TryGetValue(assetBundleName, out e) ? Hash128.Parse(e.Key) : new Hash128();
        }
    }

    public struct Hash128
    {
        string _value;

        public static Hash128 Parse(string hashString) { return new Hash128 { _value = hashString }; }
        public override string ToString() { return _value ?? "00000000000000000000000000000000"; }
    }

    public class WWW : CustomYieldInstruction
    {
        /// <summary>
        /// Never waits, since no download is made; Unity's WWW keeps a coroutine waiting until its
        /// request ends.
        /// </summary>
        public override bool keepWaiting { get { return false; } }
        public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }
    }
}
