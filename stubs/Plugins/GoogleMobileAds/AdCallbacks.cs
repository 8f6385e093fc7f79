// Stand-in for Google Mobile Ads (GoogleMobileAds.Api): what the ads share; their events reach the game on the next frame through EngineLoop.QueueSdkAnswer, as the SDK's do.
using UnityEngine;

namespace GoogleMobileAds.Api
{
    internal static class AdCallbacks
    {
        public static bool Offline
        {
            get { return Application.internetReachability == NetworkReachability.NotReachable; }
        }
    }
}
