namespace AssetBundles {
    /// <summary>
    /// A bundle download that could not be started (no network or no URL from the backend) and is
    /// tried again from the manager's Update.
    /// </summary>
    public class RetryWebRequest {
        public string bundleName;
        public bool isLoadingManifest;
    }
}
