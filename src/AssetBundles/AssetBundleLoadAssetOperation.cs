namespace AssetBundles {
    /// <summary>
    /// A load of one asset from a bundle.
    /// </summary>
    public abstract class AssetBundleLoadAssetOperation : AssetBundleLoadOperation {
        /// <summary>
        /// The loaded asset, or null while the load is not done.
        /// </summary>
        public abstract T GetAsset<T>() where T : UnityEngine.Object;
    }
}
