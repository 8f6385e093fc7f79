// Stand-in for Google Mobile Ads (GoogleMobileAds.Api): an interstitial that loads on the next frame and, shown, opens and closes.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public class InterstitialAd
    {
        readonly string _adUnitId;
        bool _loaded;

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdClosed;

        public InterstitialAd(string adUnitId)
        {
            _adUnitId = adUnitId;
        }

        /// <summary>Loads on the next frame (see AdCallbacks.Load).</summary>
        public void LoadAd(AdRequest request)
        {
            Debug.Log("[Ads stand-in] InterstitialAd.LoadAd " + _adUnitId);
            AdCallbacks.Load(() =>
            {
                _loaded = true;
                OnAdLoaded?.Invoke(this, EventArgs.Empty);
            }, e => OnAdFailedToLoad?.Invoke(this, e));
        }

        /// <summary>A loaded ad opens and closes on the next frame; an ad not loaded does nothing.</summary>
        public void Show()
        {
            if (!_loaded)
            {
                Debug.Log("[Ads stand-in] InterstitialAd.Show " + _adUnitId + ": not loaded");
                return;
            }

            _loaded = false;
            Debug.Log("[Ads stand-in] InterstitialAd.Show " + _adUnitId);
            EngineLoop.QueueSdkAnswer(() =>
            {
                OnAdOpening?.Invoke(this, EventArgs.Empty);
                OnAdClosed?.Invoke(this, EventArgs.Empty);
            });
        }
    }
}
