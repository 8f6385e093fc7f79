using UnityEngine;

namespace AssetBundles {
    /// <summary>
    /// A downloaded AssetBundle and how many loads hold it. It is unloaded when the count drops
    /// back to zero.
    /// </summary>
    public class LoadedAssetBundle {
        public AssetBundle m_AssetBundle;
        public int m_ReferencedCount;

        public LoadedAssetBundle(AssetBundle assetBundle) {
            m_AssetBundle = assetBundle;
            m_ReferencedCount = 1;
        }
    }
}
