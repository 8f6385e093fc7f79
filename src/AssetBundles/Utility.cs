/*
 * Maps the running Unity platform to a short platform name and supplies a fixed environment name;
 * AssetBundleManager joins both into each bundle ID it requests.
 */
using UnityEngine;

namespace AssetBundles {
    public class Utility {
        public const string AssetBundlesOutputPath = "AssetBundles";

        public static string GetPlatformName() {
            return GetPlatformForAssetBundles(Application.platform);
        }

        /// <summary>
        /// Returns the same value on every platform and build.
        /// </summary>
        public static string GetEnviroment() {

            return "PRODUCTION";
        }

        private static string GetPlatformForAssetBundles(RuntimePlatform platform) {
            switch (platform) {
                case RuntimePlatform.Android:
                    return "Android";
                case RuntimePlatform.IPhonePlayer:
                    return "iOS";
                case RuntimePlatform.WebGLPlayer:
                    return "WebGL";
                case RuntimePlatform.WindowsPlayer:
                    return "Windows";
                case RuntimePlatform.OSXPlayer:
                    return "OSX";
                default:
                    // Every platform not listed, including the editor, yields null as the platform
                    // name.
                    return null;
            }
        }
    }
}
