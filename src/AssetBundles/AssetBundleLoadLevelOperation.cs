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

        public AssetBundleLoadLevelOperation(string assetBundleName, string levelName, bool isAdditive, SceneManagement.SceneModel model, bool loadLevel) {
            AssetBundleName = assetBundleName;
            _levelName = levelName;
            _isAdditive = isAdditive;
            _loadLevel = loadLevel;
        }

        protected override AsyncOperation StartLoad() {
            return _loadLevel ? SceneManager.LoadSceneAsync(_levelName, _isAdditive ? LoadSceneMode.Additive : LoadSceneMode.Single) : null;
        }
    }
}
