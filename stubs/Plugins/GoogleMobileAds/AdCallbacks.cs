// Stand-in for Google Mobile Ads (GoogleMobileAds.Api): how an ad loads, shared by the interstitial and the rewarded video; events reach the game on the next frame, as the SDK's do.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    internal static class AdCallbacks
    {
        /// <summary>Loads on the next frame; fails only while the device is offline.</summary>
        public static void Load(Action loaded, Action<AdFailedToLoadEventArgs> failed)
        {
            EngineLoop.QueueSdkAnswer(() =>
            {
                if (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    failed(new AdFailedToLoadEventArgs());
                    return;
                }
                loaded();
            });
        }
    }
}
