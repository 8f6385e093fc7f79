using System;
using UnityEngine;

namespace AssetBundles {
    /// <summary>
    /// Loads the AssetBundleManifest from the manifest bundle and hands it to the
    /// AssetBundleManager. Done only once the manager has it, since every other load needs it.
    /// </summary>
    public class AssetBundleLoadManifestOperation : AssetBundleLoadAssetOperationFull {
        private bool _manifestSet = false;

        public AssetBundleLoadManifestOperation(string assetBundleName, string assetName, Type type, bool loadInmediately)
            : base(assetBundleName, assetName, type, loadInmediately) {
        }

        public override bool Update() {
            base.Update();
            return !IsDone();
        }

        public override bool IsDone() {
            if (!_manifestSet && IsLoaded()) {
                AssetBundleManager.AssetBundleManifestObject = GetAsset<AssetBundleManifest>();
                _manifestSet = true;
            }
            return _manifestSet;
        }
    }
}
