using System;
using UnityEngine;

namespace AssetBundles {
    /// <summary>
    /// Waits for a bundle and, with loadInmediately, loads all its assets of the given type. Without
    /// it the operation is done as soon as the bundle is downloaded.
    /// </summary>
    public class AssetBundleLoadAllAssetsOperation : AssetBundleLoadOperation {
        protected Type _type;
        protected bool _loadInmediately;

        public AssetBundleLoadAllAssetsOperation(string assetBundleName, Type type, bool loadInmediately) {
            AssetBundleName = assetBundleName;
            _type = type;
            _loadInmediately = loadInmediately;
        }

        protected override AsyncOperation StartLoad() {
            return _loadInmediately ? _assetBundle.LoadAllAssetsAsync(_type) : null;
        }

        /// <summary>
        /// The bundle's assets of type T (the bundle is asked for T itself), or an empty array
        /// while the load is not done.
        /// </summary>
        public T[] GetAssets<T>() where T : UnityEngine.Object {
            if (!IsDone()) {
                return new T[0];
            }
            return _assetBundle.LoadAllAssets<T>();
        }
    }
}
