using UnityEngine;
using UnityEngine.SceneManagement;

namespace AssetBundles {
    /// <summary>
    /// Waits for a scene's bundle and, with loadLevel, then loads the scene (additively or as the
    /// single scene). Without loadLevel only the bundle is fetched, so a later scene load finds it.
    /// </summary>
    public class AssetBundleLoadLevelOperation : AssetBundleLoadOperation {
        private string _levelName;
        private bool _isAdditive;
        private bool _loadLevel;
        private bool _bundleLoaded = false;
        private AsyncOperation _request;

        public AssetBundleLoadLevelOperation(string assetBundleName, string levelName, bool isAdditive, SceneManagement.SceneModel model, bool loadLevel) {
            AssetBundleName = assetBundleName;
            _levelName = levelName;
            _isAdditive = isAdditive;
            _loadLevel = loadLevel;
        }

        public override bool Update() {
            if (_bundleLoaded) {
                return false;
            }

            string error;
            if (AssetBundleManager.GetLoadedAssetBundle(AssetBundleName, out error) == null) {
                return true;
            }

            _bundleLoaded = true;
            if (_loadLevel) {
                _request = SceneManager.LoadSceneAsync(_levelName, _isAdditive ? LoadSceneMode.Additive : LoadSceneMode.Single);
            }
            return false;
        }

        public override bool IsDone() {
            return _bundleLoaded && (_request == null || _request.isDone);
        }

        public override void Reset() {
            _bundleLoaded = false;
            _request = null;
        }
    }
}
