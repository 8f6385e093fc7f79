using System;
using UnityEngine;

namespace AssetBundles {
    /// <summary>
    /// Loads one asset, by name, from its bundle once the bundle is downloaded. With
    /// loadInmediately the asset is loaded as soon as the bundle is there; without it the operation
    /// is done with the bundle and the asset is read when it is asked for.
    /// </summary>
    public class AssetBundleLoadAssetOperationFull : AssetBundleLoadAssetOperation {
        protected string _assetName;
        protected Type _type;
        protected bool _loadInmediately;
        protected AssetBundle _assetBundle;
        protected AssetBundleRequest _request;

        public AssetBundleLoadAssetOperationFull(string assetBundleName, string assetName, Type type, bool loadInmediately) {
            AssetBundleName = assetBundleName;
            _assetName = assetName;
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
                _request = _assetBundle.LoadAssetAsync(_assetName, _type);
            }
            return false;
        }

        public override bool IsDone() {
            return IsAssetLoaded();
        }

        public override T GetAsset<T>() {
            if (!IsAssetLoaded()) {
                return null;
            }
            if (_request != null) {
                return _request.asset as T;
            }
            return _assetBundle.LoadAsset(_assetName, _type) as T;
        }

        public override void Reset() {
            _assetBundle = null;
            _request = null;
        }

        protected bool IsAssetLoaded() {
            return _assetBundle != null && (_request == null || _request.isDone);
        }
    }
}
