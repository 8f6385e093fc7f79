// Stand-in for Google Mobile Ads (GoogleMobileAds.Api): MobileAds, AdRequest and the event argument types.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public class MobileAds
    {
        public static void Initialize(string appId)
        {
            Debug.Log("[Ads stand-in] MobileAds.Initialize " + appId);
        }
    }

    public class AdRequest
    {
        AdRequest()
        {
        }

        public class Builder
        {
            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
    }

    /// <summary>What a rewarded video pays: a reward type and an amount.</summary>
    public class Reward : EventArgs
    {
        public string Type { get; set; }

        public double Amount { get; set; }
    }
}
