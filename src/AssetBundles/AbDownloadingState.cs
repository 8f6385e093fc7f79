namespace AssetBundles {
    /// <summary>
    /// Download state of the asset bundles, as told to the AssetBundleManager.
    /// </summary>
    public enum AbDownloadingState {
        Idle,
        Downloading
    }
}
