using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using System.Text;
using System.IO;
using System;
using Fabric.Crashlytics;
using System.Linq;
using GameSparks.Api.Responses;
using ApplangaSDK.Unity;
using InputSystem;

namespace AssetBundles {
    // Class takes care of loading assetBundle and its dependencies
    // automatically, loading variants automatically.
    public class AssetBundleManager : Singleton<AssetBundleManager> {
        public enum LogMode { All, JustErrors };
        public enum LogType { Info, Warning, Error };

        private AbDownloadingState _downloadingState;

        static LogMode m_LogMode = LogMode.All;
        static string m_BaseDownloadingURL = string.Empty;
        static string[] m_ActiveVariants = new string[] { };
        static AssetBundleManifest m_AssetBundleManifest = null;

        private int _currentWwwOpsCount = 0;
        private float _currentWwwOpsPercentage = 0f;

        static Dictionary<string, LoadedAssetBundle> m_LoadedAssetBundles = new Dictionary<string, LoadedAssetBundle>();
        /// <summary>
        /// Key to string UnityWebRequest to keep track of downloading AssetBundles
        /// </summary>
        static Dictionary<string, UnityWebRequest> m_DownloadingWWWs = new Dictionary<string, UnityWebRequest>();
        /// <summary>
        /// Keeps track throughout the life of the game of low level AssetBundle errors. If there's an error with an AssetBundle and it gets unloaded. Ideally that shouldn't ever happen, but just in case We keep track of it so we don;t try to load it more than once and allow an informed error to be reported at the type of failure
        /// </summary>
        static Dictionary<string, string> m_DownloadingErrors = new Dictionary<string, string>();
        /// <summary>
        /// Load operations that are still in progress
        /// </summary>
        static List<AssetBundleLoadOperation> m_InProgressOperations = new List<AssetBundleLoadOperation>();

        /// <summary>
        /// Keeps track of the AssetBundles whose GameSparks request is still processing
        /// </summary>
        private static RequestsBeingProcessed m_RequestBeingProcessed = new RequestsBeingProcessed();

        private int _currentStep = 0;
        private int _totalSteps = 2;

        static Dictionary<string, string[]> m_Dependencies = new Dictionary<string, string[]>();

        static List<RetryWebRequest> m_retryWebRequests = new List<RetryWebRequest>();

        private bool _errorBlockDownload = false;

        public string CsvLookupTable = string.Empty;
        static Dictionary<string, string> assetsLookup = new Dictionary<string, string>();
        static Queue<DelayedWebRequest> m_delayedBufferRequest = new Queue<DelayedWebRequest>();

        public AbDownloadingState DownloadingState {
            set {
                _downloadingState = value;
            }
        }

        public bool IsAnyDownloadRunning() {
            return m_DownloadingWWWs.Count > 0;
        }

        // The log mode used by the manager.
        public static LogMode logMode {
            get { return m_LogMode; }
            set { m_LogMode = value; }
        }

        // The base downloading url which is used to generate the full downloading url with the assetBundle names.
        public static string BaseDownloadingURL {
            get { return m_BaseDownloadingURL; }
            set { m_BaseDownloadingURL = value; }
        }

        // Variants which is used to define the active variants.
        public static string[] ActiveVariants {
            get { return m_ActiveVariants; }
            set { m_ActiveVariants = value; }
        }

        // AssetBundleManifest object which can be used to load the dependecies and check suitable assetBundle variants.
        public static AssetBundleManifest AssetBundleManifestObject {
            set { m_AssetBundleManifest = value; }
        }

        private static void Log(LogType logType, string text) {
        }

        private static string GetStreamingAssetsPath() {
            // In the editor bundles are read from the working directory, with backslashes turned
            // into slashes for the file URL.
            if (Application.isEditor)
                return "file://" + System.Environment.CurrentDirectory.Replace("\\", "/"); // Use the build output folder directly.
            if (Application.isMobilePlatform || Application.isConsolePlatform)
                return Application.streamingAssetsPath;
            else // For standalone player.
                return "file://" + Application.streamingAssetsPath;
        }

        public static string GetAssetBundleForAssetName(string assetName) {
            string abName = string.Empty;
            assetsLookup.TryGetValue(assetName, out abName);
            return abName;
        }

        /// <summary>
        /// Returns an LoadedAssetBundle instance (AssetBundle instance plus any dependency). Returns errors if the AssetBundle failed downloading and we are loading it (a failed download will unload the asset bundle to save memory)
        /// </summary>
        /// <param name="assetBundleName">The AssetBundle</param>
        /// <param name="error">The error in case of one has happened</param>
        /// <returns></returns>
        public static LoadedAssetBundle GetLoadedAssetBundle(string assetBundleName, out string error) {
            // A recorded error takes precedence over a loaded bundle. Otherwise null is returned
            // until the bundle and every recorded dependency are loaded.
            if (m_DownloadingErrors.TryGetValue(assetBundleName, out error))
                return null;

            LoadedAssetBundle bundle = null;
            m_LoadedAssetBundles.TryGetValue(assetBundleName, out bundle);
            if (bundle == null)
                return null;

            // No dependencies are recorded, only the bundle itself is required.
            string[] dependencies = null;
            if (!m_Dependencies.TryGetValue(assetBundleName, out dependencies))
                return bundle;

            // Check dependencies.
            foreach (var dependency in dependencies) {
                if (m_DownloadingErrors.TryGetValue(dependency, out error))
                    return bundle;

                LoadedAssetBundle dependentBundle;
                m_LoadedAssetBundles.TryGetValue(dependency, out dependentBundle);
                if (dependentBundle == null)
                    return null;
            }

            return bundle;
        }

        /// <summary>
        /// Checkes AssetBundle CSV table to look for a specific asset
        /// </summary>
        /// <param name="assetName">Name of the asset to look for</param>
        /// <returns>Boolean indicating if the asset was found in the Lookup or not.</returns>
 		public static bool Contains(string assetName) {
            return assetsLookup.ContainsKey(assetName);
        }

        /// <summary>
        /// Loads the AssetBundle Lookup table asynchronously. We use the table to find where certain asset is to trigger its download so we can later load it.
        /// </summary>
        /// <returns>Yield statement</returns>
 		public static IEnumerator LoadLookupTable() {
            // Initialize must have finished first, because RemapVariantName reads the manifest.
            // The lowercased table name is used as the bundle name and the table name itself as
            // the asset name.
            string file = Singleton<AssetBundleManager>.Instance.CsvLookupTable;
            var assetLoadRequest = LoadAssetAsync(Singleton<AssetBundleManager>.Instance.CsvLookupTable.ToLower(), file, typeof(TextAsset), true);
            while (!assetLoadRequest.IsDone()) {
                yield return null;
            }
            TextAsset kvps = assetLoadRequest.GetAsset<TextAsset>();
            // Each line is "assetName,bundleName" with whitespace trimmed. A later line for the
            // same asset overwrites an earlier one.
            string[] readText = kvps.text.Split("\n"[0]);
            foreach (string kvp in readText) {
                string[] split = kvp.Trim().Split(","[0]);
                if (split.Length < 2)
                    continue;
                assetsLookup[split[0]] = split[1];
            }
        }

        // Initialize the downloading url and AssetBundleManifest object.
        public static AssetBundleLoadManifestOperation Initialize() {
            return Initialize(Utility.GetPlatformName());
        }

        // Initialize the downloading url with a AssetBundleManifest object. It doesn't work on the editor
        // or in local bundles test.
        public static AssetBundleLoadManifestOperation Initialize(string manifestAssetBundleName) {
            LoadAssetBundle(manifestAssetBundleName, true);
            var operation = new AssetBundleLoadManifestOperation(manifestAssetBundleName, "AssetBundleManifest", typeof(AssetBundleManifest), true);
            m_InProgressOperations.Add(operation);
            return operation;
        }

        // Load AssetBundle and its dependencies.
        protected static void LoadAssetBundle(string assetBundleName, bool isLoadingAssetBundleManifest = false) {
            // Without a manifest, ordinary loads return without doing anything, since hashes and
            // dependencies come from it.
            if (!isLoadingAssetBundleManifest) {
                if (m_AssetBundleManifest == null) {
                    return;
                }
            }

            // Check if the assetBundle has already been processed.
            bool isAlreadyProcessed = LoadAssetBundleInternal(assetBundleName, isLoadingAssetBundleManifest);

            // Load dependencies. Recursively loads any other bundle needed by this bundle
            if (!isAlreadyProcessed && !isLoadingAssetBundleManifest) {
                // Dependencies are only fetched for a bundle that was not already loaded,
                // downloading or requested, so repeated loads do not queue them twice.
                LoadDependencies(assetBundleName);
            }
        }

        // Remaps the asset bundle name to the best fitting asset bundle variant.
        protected static string RemapVariantName(string assetBundleName) {
            string[] bundlesWithVariant = m_AssetBundleManifest.GetAllAssetBundlesWithVariant();

            // Get base bundle name
            string baseName = assetBundleName.Split(new char[] { '.' })[0];

            // The variant with the lowest index in m_ActiveVariants wins. With active variants
            // {"hd","sd"} and manifest entries "ui.sd" and "ui.hd", "ui" maps to "ui.hd".
            int bestFit = int.MaxValue;
            int bestFitIndex = -1;
            // Loop all the assetBundles with variant to find the best fit variant assetBundle.
            for (int i = 0; i < bundlesWithVariant.Length; i++) {
                string[] curSplit = bundlesWithVariant[i].Split(new char[] { '.' });
                string curBaseName = curSplit[0];
                string curVariant = curSplit[1];

                if (curBaseName != baseName)
                    continue;

                // A variant missing from the active list ranks below every active one. Ties keep
                // the earlier entry, so the first such variant is used only when no active variant
                // matches.
                int found = System.Array.IndexOf(m_ActiveVariants, curVariant);

                // If there is no active variant found. We still want to use the first
                if (found == -1)
                    found = int.MaxValue - 1;

                if (found < bestFit) {
                    bestFit = found;
                    bestFitIndex = i;
                }
            }

            // With no bundle sharing the base name, the input name is returned unchanged.
            if (bestFitIndex != -1) {
                return bundlesWithVariant[bestFitIndex];
            }
            else {
                return assetBundleName;
            }
        }

        // Starts the download of a single assetBundle unless it is already loaded or being requested.
        protected static bool LoadAssetBundleInternal(string assetBundleName, bool isLoadingAssetBundleManifest) {
            // Already loaded.
            LoadedAssetBundle bundle = null;
            // Only a bundle that is already loaded gets its reference count raised here. A bundle
            // still downloading or awaiting GameSparks returns true without it. False means a new
            // request was started or queued for retry.
            m_LoadedAssetBundles.TryGetValue(assetBundleName, out bundle);

            if (bundle != null) {
                bundle.m_ReferencedCount++;
                return true;
            }

            // This AssetBundle is already being downloaded
            if (m_DownloadingWWWs.ContainsKey(assetBundleName)) {
                return true;
            }

            if (m_RequestBeingProcessed.Contains(assetBundleName)) {
                return true;
            }

            m_RequestBeingProcessed.AddProcess(assetBundleName);

            // The bundle ID sent to GameSparks joins name, platform and environment with dashes.
            // For example, "ui.hd" on Android gives "ui.hd-Android-PRODUCTION".
            string ABIDToDownload = string.Format("{0}-{1}-{2}", assetBundleName, Utility.GetPlatformName(), Utility.GetEnviroment());

            Crashlytics.SetKeyValue("last_AB_requested", ABIDToDownload);

            if (Application.internetReachability == NetworkReachability.NotReachable) {
                //No network available, so the download is queued for retry
                m_RequestBeingProcessed.RemoveProcess(assetBundleName);
                m_retryWebRequests.Add(new RetryWebRequest() { bundleName = assetBundleName, isLoadingManifest = isLoadingAssetBundleManifest});
                AssetBundleManager.Instance.ShowErrorConfimationPopUp();
            }
            else {
                Singleton<GameSparksManager>.Instance.DownloadAssetBundle(ABIDToDownload, delegate (GetDownloadableResponse response) {
                    if (!response.HasErrors) {
                        //Create our correct asset bundle depending if it is the initializing Asset Bundle Manifest or not
                        UnityWebRequest request = null;
                        string url = response.Url;
                        AssetBundleManager.Log(AssetBundleManager.LogType.Info, "Asset bundle: GS response url -> \"" + url + "\"");
                        if (isLoadingAssetBundleManifest) {
                            // The manifest is fetched without a hash, because bundle hashes come
                            // from the manifest itself.
                            request = UnityWebRequest.GetAssetBundle(url);
                        }
                        else {
                            // Other bundles pass their manifest hash so Unity can serve them from
                            // its cache when the hash matches. A CRC of 0 skips the CRC check.
                            request = UnityWebRequest.GetAssetBundle(url, m_AssetBundleManifest.GetAssetBundleHash(assetBundleName), 0);
                        }
                        // The request is only recorded once GameSparks answers. Until then
                        // m_RequestBeingProcessed blocks duplicate requests for the bundle.
                        request.SendWebRequest();

                        //AB Download requested
                        m_DownloadingWWWs.Add(assetBundleName, request);
                    }
                    else {
                        //GameSparks failed to provide the Asset bundle
                        m_RequestBeingProcessed.RemoveProcess(assetBundleName);

                        // Cleared above for the same reason, so the queued retry can issue a new
                        // GameSparks request.
                        m_retryWebRequests.Add(new RetryWebRequest() { bundleName = assetBundleName, isLoadingManifest = isLoadingAssetBundleManifest});
                        AssetBundleManager.Instance.ShowErrorConfimationPopUp();

                        Crashlytics.RecordCustomException("AB GameSparks Error", response.Errors.JSON, StackTraceUtility.ExtractStackTrace());
                    }
                });
            }
            return false;
        }

        public void BlockDownloads(bool block = true) {
            _errorBlockDownload = block;
        }

        public void ShowErrorConfimationPopUp(Action<bool> OnRetry = null) {
            // While downloads are blocked a second call returns at once. Only one popup is shown,
            // and Update skips its work until the player taps retry.
            if (_errorBlockDownload) {
                return;
            }
            AssetBundleManager.Instance.BlockDownloads(true);
            bool initState = InputManager.Instance.gameObject.activeSelf;
            // The input object is forced active so the popup can be tapped. Its previous state is
            // restored on retry and passed to OnRetry.
            InputManager.Instance.gameObject.SetActive(true);
            ScreenFadeController.Instance.ShowErrorPopup(
                Applanga.GetString(Constants.KEY_E_AssetRequests, Constants.KEY_E_AssetRequests, new object[0]), () => {
                    InputManager.Instance.gameObject.SetActive(initState);
                    AssetBundleManager.Instance.BlockDownloads(false);
                    if (OnRetry != null) {
                        OnRetry(initState);
                    }
                }, null, Applanga.GetString(Constants.KEY_C_Retry, Constants.KEY_C_Retry, new object[0]));
        }

        /// <summary>
        /// Addds a random string to the url in order to avoid the Unity Cache functionality
        /// </summary>
        /// <param name="url"> String url to randomize</param>
        /// <returns>Randomized url</returns>
        public static string URLAntiCacheRandomizer(string url) {
            string extraStr = string.Empty;
            // Each Range call returns an int from 1000000 to 7999999, so the suffix has 14 digits,
            // e.g. url + "?p=12345677654321".
            extraStr += UnityEngine.Random.Range(1000000, 8000000).ToString();
            extraStr += UnityEngine.Random.Range(1000000, 8000000).ToString();
            var outputURL = url + "?p=" + extraStr;
            return outputURL;
        }

        // Where we get all the dependencies and load them all.
        protected static void LoadDependencies(string assetBundleName) {
            if (m_AssetBundleManifest == null) {
                return;
            }

            // Get dependecies from the AssetBundleManifest object..
            string[] dependencies = m_AssetBundleManifest.GetAllDependencies(assetBundleName);
            // A bundle with no dependencies gets no entry in m_Dependencies.
            if (dependencies.Length == 0)
                return;

            // Names are remapped before they are stored, so UnloadDependencies releases the same
            // variant names that were loaded.
            for (int i = 0; i < dependencies.Length; i++)
                dependencies[i] = RemapVariantName(dependencies[i]);

            // Record and load all dependencies.
            m_Dependencies[assetBundleName] = dependencies;
            for (int i = 0; i < dependencies.Length; i++) {
                AssetBundleLoadAllAssetsOperation operation = new AssetBundleLoadAllAssetsOperation(dependencies[i], typeof(UnityEngine.Object), true);
                m_InProgressOperations.Add(operation);
                // GetAllDependencies already lists indirect dependencies, so each one is started
                // directly rather than recursing. Each also gets a load-all operation so Update
                // tracks and reports its download.
                LoadAssetBundleInternal(dependencies[i], false);
            }
        }

        // Unload assetbundle and its dependencies.
        public static void UnloadAssetBundle(string assetBundleName) {
            UnloadAssetBundleInternal(assetBundleName);
            UnloadDependencies(assetBundleName);
        }

        protected static void UnloadDependencies(string assetBundleName) {
            string[] dependencies = null;
            if (!m_Dependencies.TryGetValue(assetBundleName, out dependencies))
                return;

            // Loop dependencies.
            foreach (var dependency in dependencies) {
                UnloadAssetBundleInternal(dependency);
            }

            // The record is dropped after one call, whether or not the reference counts reached
            // zero.
            m_Dependencies.Remove(assetBundleName);
        }

        protected static void UnloadAssetBundleInternal(string assetBundleName) {
            string error;
            // Bundles with a recorded error or a missing dependency are not released here, since
            // GetLoadedAssetBundle returns null for them.
            LoadedAssetBundle bundle = GetLoadedAssetBundle(assetBundleName, out error);
            if (bundle == null) {
                return;
            }

            if (--bundle.m_ReferencedCount == 0) {
                // Unload(false) frees the bundle but leaves objects already loaded from it alive.
                bundle.m_AssetBundle.Unload(false);
                m_LoadedAssetBundles.Remove(assetBundleName);

                Log(LogType.Info, assetBundleName + " has been unloaded successfully");
            }
        }

        // Update is called once per frame
        void Update() {
            if (_errorBlockDownload) {
                return;
            }
            //Create the lists to keep track which AssetBundle we have configured correctly
            List<string> keysWithLoadingResults = new List<string>();
            List<string> keysWithError = new List<string>();

            // Progress counted in operations: _currentWwwOpsCount minus the running downloads,
            // plus the fractional progress of each running download. With 5 counted operations and
            // 2 downloads at 0.5 and 0.25, this gives 3 + 0.75 = 3.75.
            _currentWwwOpsPercentage = (_currentWwwOpsCount - m_DownloadingWWWs.Count) * 1f;
            UnityWebRequest www;

            foreach (var downloadingBundle in m_DownloadingWWWs) {
                www = downloadingBundle.Value;
                _currentWwwOpsPercentage += Math.Max(www.downloadProgress, 0f);
                if (www.error != null || www.isNetworkError || www.isHttpError) {
                    // A later failure of the same bundle replaces the earlier message.
                    if (m_DownloadingErrors.ContainsKey(downloadingBundle.Key)) {
                        m_DownloadingErrors[downloadingBundle.Key] = string.Format("Failed downloading bundle {0} from {1}: {2}", downloadingBundle.Key, www.url, www.error);
                    }
                    else {
                        m_DownloadingErrors.Add(downloadingBundle.Key, string.Format("Failed downloading bundle {0} from {1}: {2}", downloadingBundle.Key, www.url, www.error));
                    }
                    keysWithError.Add(downloadingBundle.Key);
                    continue;
                }

                if (www.isDone) {
                    var newBundle = DownloadHandlerAssetBundle.GetContent(www);
                    if (newBundle == null) {
                        if (m_DownloadingErrors.ContainsKey(downloadingBundle.Key)) {
                            m_DownloadingErrors[downloadingBundle.Key] = string.Format("{0} is not a valid asset bundle.", downloadingBundle.Key);
                        }
                        else {
                            m_DownloadingErrors.Add(downloadingBundle.Key, string.Format("{0} is not a valid asset bundle.", downloadingBundle.Key));
                        }

                        // A download that finishes without a usable bundle keeps its error entry
                        // and is dropped from the downloads. From then on GetLoadedAssetBundle
                        // returns that error.
                        keysWithLoadingResults.Add(downloadingBundle.Key);
                    }
                    else {
                        AssetBundleManager.Log(AssetBundleManager.LogType.Warning, "Downloading " + downloadingBundle.Key + " is done at frame " + Time.frameCount);
                        m_LoadedAssetBundles.Add(downloadingBundle.Key, new LoadedAssetBundle(DownloadHandlerAssetBundle.GetContent(www)));
                        keysWithLoadingResults.Add(downloadingBundle.Key);
                    }
                }
            }

            // Changes to the downloads are made after enumeration, because a Dictionary cannot be
            // modified while it is being enumerated.
            foreach (string key in keysWithError) {
                www = m_DownloadingWWWs[key];
                //Retry AssetBundle download
                m_DownloadingWWWs[key] = UnityWebRequest.GetAssetBundle(www.url);
                www.Abort();
                m_DownloadingWWWs[key].SendWebRequest();
            }

            // Only one queued retry is started per frame.
            if (m_retryWebRequests.Count > 0) {
                LoadAssetBundle(m_retryWebRequests[0].bundleName, m_retryWebRequests[0].isLoadingManifest);
                m_retryWebRequests.RemoveAt(0);
            }

            foreach (var key in keysWithLoadingResults) {
                www = m_DownloadingWWWs[key];
                m_DownloadingWWWs.Remove(key);
                www.Dispose();
            }

            // Counts operations whose bundle is not loaded yet. The downloading screen stays up
            // while any remain.
            int downloadingBundlesLeft = m_InProgressOperations.Where(x => !m_LoadedAssetBundles.ContainsKey(x.AssetBundleName)).Count();
            if (downloadingBundlesLeft > 0) {
                ScreenFadeController.Instance.ShowDownloadingScreen(m_InProgressOperations.Count);
            }
            else {
                ScreenFadeController.Instance.HideDownloadingScreen();
            }

            // Load assetBundles and loads all operations. Update each of the loading AssetBundle's progress
            bool pHasErrors = false;
            Queue<string> retryABIDs = new Queue<string>();
            // The index only advances when an operation stays in the list, since RemoveAt shifts
            // the next operation into slot i. The loop stops early once downloads are blocked.
            for (int i = 0; i < m_InProgressOperations.Count && !_errorBlockDownload;) {

                // A failed operation gets a fresh request for the same URL, but that request is
                // not sent until the player taps retry. Its error entry is cleared so
                // GetLoadedAssetBundle stops reporting it.
                if (m_InProgressOperations[i].HasErrors()) {
                    if (!m_DownloadingWWWs.TryGetValue(m_InProgressOperations[i].AssetBundleName, out www)) {
                        // The download was already dropped, so its recorded error is kept.
                        i++;
                        continue;
                    }
                    var url = www.url;

                    www.Abort();

                    //reload asset bundle
                    m_DownloadingWWWs[m_InProgressOperations[i].AssetBundleName] = UnityWebRequest.GetAssetBundle(url);
                    m_DownloadingErrors.Remove(m_InProgressOperations[i].AssetBundleName);

                    //Reset asset bundle load
                    m_InProgressOperations[i].Reset();
                    retryABIDs.Enqueue(m_InProgressOperations[i].AssetBundleName);
                    pHasErrors = true;
                    i++;
                    

                    continue;
                }

                if (!m_InProgressOperations[i].Update()) {
                    // Cleared so the bundle can be requested again after it has been unloaded.
                    m_RequestBeingProcessed.RemoveProcess(m_InProgressOperations[i].AssetBundleName);
                    m_InProgressOperations.RemoveAt(i);
                    // Clamped at zero because dependency and manifest operations are removed here
                    // too, but they never raised the count when they were added.
                    AssetBundleManager.Instance._currentWwwOpsCount = Mathf.Max(0, AssetBundleManager.Instance._currentWwwOpsCount - 1);
                }
                else {
                    i++;
                }
            };

            if (pHasErrors) {
                pHasErrors = false;
                // Several operations can share one bundle, so duplicates are dropped and each
                // replacement request is sent once.
                retryABIDs = new Queue<string>(retryABIDs.Distinct());
                AssetBundleManager.Instance.ShowErrorConfimationPopUp((x) => {
                    while(retryABIDs.Count > 0) {
                        m_DownloadingWWWs[retryABIDs.Dequeue()].SendWebRequest();
                    }
                    _errorBlockDownload = false;
                });
            }

            // Update loading progress bar
            ScreenFadeController.Instance.UpdateDownloadProgress(m_InProgressOperations.Count);
        }

        /// <summary>
        /// Loads the specific Asset from an AssetBundle (in async) only if it has been previously downloaded.
        /// </summary>
        /// <param name="assetName">Asset To Load</param>
        /// <param name="type">Type of object to load</param>
        public static AssetBundleLoadAssetOperation LoadAssetAsync(string assetName, System.Type type, bool loadInmediately) {
            string assetBundleName = string.Empty;
            // The bundle comes from the lookup table, so LoadLookupTable must have completed.
            assetsLookup.TryGetValue(assetName, out assetBundleName);
            return LoadAssetAsync(assetBundleName, assetName, type, loadInmediately);
        }

        /// <summary>
        /// Loads the specific Asset from an AssetBundle (in async) only if it has been previously downloaded.
        /// </summary>
        /// <param name="assetBundleName">AssetBundle name where the asset is</param>
        /// <param name="assetName">Asset To Load</param>
        /// <param name="type">Type of object to load</param>
        public static AssetBundleLoadAssetOperation LoadAssetAsync(string assetBundleName, string assetName, Type type, bool loadInmediately) {
            Log(LogType.Info, "Loading " + assetName + " from " + assetBundleName + " bundle");
            // Counted to give Update's progress a total. Update lowers it as operations finish.
            AssetBundleManager.Instance._currentWwwOpsCount++;
            AssetBundleLoadAssetOperation operation = null;
            assetBundleName = RemapVariantName(assetBundleName);
            LoadAssetBundle(assetBundleName);
            // Only the file name without extension is used, e.g. "Props/Chair.prefab" becomes
            // "Chair".
            operation = new AssetBundleLoadAssetOperationFull(assetBundleName, Path.GetFileNameWithoutExtension(assetName), type, loadInmediately);

            m_InProgressOperations.Add(operation);

            return operation;
        }

        /// <summary>
        /// Loads All the Assets from an AssetBundle (in async) only if it has been previously downloaded
        /// </summary>
        /// <typeparam name="T">Type of object to load</typeparam>
        /// <param name="assetBundleName">AssetBundle name where we're looking for an asset to load </param>
        public static AssetBundleLoadAllAssetsOperation LoadAllAssets<T>(string assetBundleName, bool loadInmediately) {
            AssetBundleLoadAllAssetsOperation operation = null;
            AssetBundleManager.Instance._currentWwwOpsCount++;
            assetBundleName = RemapVariantName(assetBundleName);
            LoadAssetBundle(assetBundleName);
            operation = new AssetBundleLoadAllAssetsOperation(assetBundleName, typeof(T), loadInmediately);
            m_InProgressOperations.Add(operation);
            return operation;
        }

        public static AssetBundleLoadOperation LoadLevelOnly(string levelName) {
            AssetBundleLoadOperation operation = null;
            string assetBundleName;
            assetsLookup.TryGetValue(levelName, out assetBundleName);
            bool isAdditive = false;
            SceneManagement.SceneModel emptyModel = new SceneManagement.SceneModel();
            assetBundleName = RemapVariantName(assetBundleName);
            LoadAssetBundle(assetBundleName);
            operation = new AssetBundleLoadLevelOperation(assetBundleName, levelName, isAdditive, emptyModel, false);

            m_InProgressOperations.Add(operation);

            return operation;
        }

        public static AssetBundleLoadOperation LoadLevelAsync(string levelName, bool isAdditive, SceneManagement.SceneModel model) {
            string assetBundleName = string.Empty;
            assetsLookup.TryGetValue(levelName, out assetBundleName);
            Log(LogType.Info, "Loading " + levelName + " from " + assetBundleName + " bundle");

            AssetBundleLoadOperation operation = null;
            assetBundleName = RemapVariantName(assetBundleName);
            LoadAssetBundle(assetBundleName);
            operation = new AssetBundleLoadLevelOperation(assetBundleName, levelName, isAdditive, model, true);

            m_InProgressOperations.Add(operation);

            return operation;
        }

        public static void RegisterAssetBundleDownload(string assetBundleName, bool isScene = false) {
            var request = new DelayedWebRequest() { bundleName = assetBundleName, IsSceneBundle = isScene };
            m_delayedBufferRequest.Enqueue(request);

        }

        public static IEnumerator FlushAssetBundleDownloadBuffer<T>() {
            var operations = new List<AssetBundleLoadOperation>();
            while (m_delayedBufferRequest.Count > 0) {
                var request = m_delayedBufferRequest.Dequeue();
                if (request.IsSceneBundle) {
                    // Scene entries are resolved through the lookup table by scene name. Other
                    // entries are used directly as bundle names.
                    operations.Add(LoadLevelOnly(request.bundleName));
                }
                else {
                    operations.Add(LoadAllAssets<T>(request.bundleName, true));
                }

            }
            // Returns only after every buffered operation reports done.
            while(operations.Where(x => !x.IsDone()).Count() > 0) {
                yield return new WaitForEndOfFrame();
            }
            yield break;
        }

    }
}
