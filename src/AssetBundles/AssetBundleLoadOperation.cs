using System.Collections;
using UnityEngine;

namespace AssetBundles {
    /// <summary>
    /// A load that waits for its asset bundle and then, if the subclass asks for one, starts a
    /// load from it. AssetBundleManager calls Update every frame until it returns false; callers
    /// poll IsDone, or yield the operation itself.
    /// </summary>
    public abstract class AssetBundleLoadOperation : IEnumerator {
        /// <summary>
        /// The downloaded bundle, or null until it is there.
        /// </summary>
        protected AssetBundle _assetBundle;
        /// <summary>
        /// The load started from the bundle, or null when there is none.
        /// </summary>
        protected AsyncOperation _request;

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
        public void Reset() {
            _assetBundle = null;
            _request = null;
        }

        /// <summary>
        /// Advances the load: once the bundle is downloaded, keeps it and starts StartLoad. False
        /// once the manager no longer needs to call it.
        /// </summary>
        public virtual bool Update() {
            if (_assetBundle != null) {
                return false;
            }

            string error;
            LoadedAssetBundle bundle = AssetBundleManager.GetLoadedAssetBundle(AssetBundleName, out error);
            if (bundle == null) {
                return true;
            }

            _assetBundle = bundle.m_AssetBundle;
            _request = StartLoad();
            return false;
        }

        /// <summary>
        /// The load to start once _assetBundle is there, or null when the bundle is all that is
        /// needed.
        /// </summary>
        protected abstract AsyncOperation StartLoad();

        public virtual bool IsDone() {
            return IsLoaded();
        }

        /// <summary>
        /// True once the bundle is there and the load started from it, if any, is done.
        /// </summary>
        protected bool IsLoaded() {
            return _assetBundle != null && (_request == null || _request.isDone);
        }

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
