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
        protected AssetBundle _assetBundle;
        protected AssetBundleRequest _request;

        public AssetBundleLoadAllAssetsOperation(string assetBundleName, Type type, bool loadInmediately) {
            AssetBundleName = assetBundleName;
            _type = type;
            _loadInmediately = loadInmediately;
        }

        public override bool Update() {
            if (_assetBundle != null) {
                return false;
            }

            string error;
            LoadedAssetBundle bundle = AssetBundleManager.GetLoadedAssetBundle(AssetBundleName, out error);
            if (bundle == null) {
                return true;
            }

            _assetBundle = bundle.m_AssetBundle;
            if (_loadInmediately) {
                _request = _assetBundle.LoadAllAssetsAsync(_type);
            }
            return false;
        }

        public override bool IsDone() {
            return _assetBundle != null && (_request == null || _request.isDone);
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

        public override void Reset() {
            _assetBundle = null;
            _request = null;
        }
    }
}
