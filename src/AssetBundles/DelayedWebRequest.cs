namespace AssetBundles {
    /// <summary>
    /// A bundle download registered ahead and started by FlushAssetBundleDownloadBuffer. For a
    /// scene bundle, bundleName holds the scene name, which the lookup table turns into the bundle.
    /// </summary>
    public class DelayedWebRequest {
        public string bundleName;
        public bool IsSceneBundle;
    }
}
