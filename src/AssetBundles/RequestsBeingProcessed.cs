using System.Collections.Generic;

namespace AssetBundles {
    /// <summary>
    /// Names of the bundles whose download URL has been asked of the backend and not answered yet.
    /// </summary>
    public class RequestsBeingProcessed {
        private HashSet<string> _bundleNames = new HashSet<string>();

        public bool Contains(string assetBundleName) {
            return _bundleNames.Contains(assetBundleName);
        }

        public void AddProcess(string assetBundleName) {
            _bundleNames.Add(assetBundleName);
        }

        public void RemoveProcess(string assetBundleName) {
            _bundleNames.Remove(assetBundleName);
        }
    }
}
