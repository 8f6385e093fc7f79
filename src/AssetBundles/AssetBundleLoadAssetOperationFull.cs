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

        public AssetBundleLoadAssetOperationFull(string assetBundleName, string assetName, Type type, bool loadInmediately) {
            AssetBundleName = assetBundleName;
            _assetName = assetName;
            _type = type;
            _loadInmediately = loadInmediately;
        }

        protected override AsyncOperation StartLoad() {
            return _loadInmediately ? _assetBundle.LoadAssetAsync(_assetName, _type) : null;
        }

        public override T GetAsset<T>() {
            if (!IsLoaded()) {
                return null;
            }
            if (_request != null) {
                return ((AssetBundleRequest)_request).asset as T;
            }
            return _assetBundle.LoadAsset(_assetName, _type) as T;
        }
    }
}
