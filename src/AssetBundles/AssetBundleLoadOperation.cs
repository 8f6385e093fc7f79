using System.Collections;

namespace AssetBundles {
    /// <summary>
    /// A load that waits for its asset bundle. AssetBundleManager calls Update every frame until it
    /// returns false; callers poll IsDone, or yield the operation itself.
    /// </summary>
    public abstract class AssetBundleLoadOperation : IEnumerator {
        public string AssetBundleName { get; protected set; }

        public object Current {
            get { return null; }
        }

        public bool MoveNext() {
            return !IsDone();
        }

        /// <summary>
        /// Starts the load over; the manager calls it when the bundle's download failed and is
        /// sent again.
        /// </summary>
        public virtual void Reset() {
        }

        /// <summary>
        /// Advances the load. False once the manager no longer needs to call it.
        /// </summary>
        public abstract bool Update();

        public abstract bool IsDone();

        /// <summary>
        /// True while the download of the bundle has a recorded error.
        /// </summary>
        public bool HasErrors() {
            string error;
            AssetBundleManager.GetLoadedAssetBundle(AssetBundleName, out error);
            return !string.IsNullOrEmpty(error);
        }
    }
}
