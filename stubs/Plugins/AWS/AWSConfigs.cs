// Stand-in for the AWS SDK for Unity (Amazon): AWSConfigs, RegionEndpoint and UnityInitializer; calls are logged, nothing is sent.
using UnityEngine;

namespace Amazon
{
    public static class AWSConfigs
    {
        public enum HttpClientOption
        {
            UnityWebRequest
        }

        static HttpClientOption s_httpClient;

        public static HttpClientOption HttpClient
        {
            get { return s_httpClient; }
            set
            {
                s_httpClient = value;
                Debug.Log("[AWS stand-in] AWSConfigs.HttpClient = " + value);
            }
        }
    }

    public sealed class RegionEndpoint
    {
        public static readonly RegionEndpoint USEast1 = new RegionEndpoint("us-east-1");

        RegionEndpoint(string systemName)
        {
            SystemName = systemName;
        }

        public string SystemName { get; private set; }

        public override string ToString()
        {
            return SystemName;
        }
    }

    /// <summary>The component the SDK keeps on a game object to run its main-thread work.</summary>
    public class UnityInitializer : MonoBehaviour
    {
        public static void AttachToGameObject(GameObject gameObject)
        {
            Debug.Log("[AWS stand-in] UnityInitializer.AttachToGameObject " + (gameObject != null ? gameObject.name : "null"));
            if (gameObject != null && gameObject.GetComponent<UnityInitializer>() == null)
            {
                gameObject.AddComponent<UnityInitializer>();
            }
        }
    }
}
