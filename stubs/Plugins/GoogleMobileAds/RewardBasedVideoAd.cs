// Stand-in for Google Mobile Ads (GoogleMobileAds.Api): the shared rewarded video, which loads on the next frame and, shown, pays its reward and closes.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public class RewardBasedVideoAd
    {
        /// <summary>What every video pays.</summary>
        const string RewardType = "coins";
        const double RewardAmount = 10;

        static readonly RewardBasedVideoAd s_instance = new RewardBasedVideoAd();

        string _adUnitId;
        bool _loaded;

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<Reward> OnAdRewarded;
        public event EventHandler<EventArgs> OnAdClosed;

        /// <summary>After the engine's Reset: no ad loaded, no handlers of destroyed objects left.</summary>
        static RewardBasedVideoAd() { EngineLoop.AfterReset += s_instance.Clear; }

        RewardBasedVideoAd()
        {
        }

        public static RewardBasedVideoAd Instance
        {
            get { return s_instance; }
        }

        /// <summary>Loads on the next frame (see AdCallbacks.Load).</summary>
        public void LoadAd(AdRequest request, string adUnitId)
        {
            _adUnitId = adUnitId;
            Debug.Log("[Ads stand-in] RewardBasedVideoAd.LoadAd " + adUnitId);
            AdCallbacks.Load(() =>
            {
                _loaded = true;
                OnAdLoaded?.Invoke(this, EventArgs.Empty);
            }, e => OnAdFailedToLoad?.Invoke(this, e));
        }

        void Clear()
        {
            _loaded = false;
            OnAdLoaded = null;
            OnAdFailedToLoad = null;
            OnAdRewarded = null;
            OnAdClosed = null;
        }

        public bool IsLoaded()
        {
            return _loaded;
        }

        /// <summary>A loaded video plays on the next frame: it pays its reward, then closes.</summary>
        public void Show()
        {
            if (!_loaded)
            {
                Debug.Log("[Ads stand-in] RewardBasedVideoAd.Show " + _adUnitId + ": not loaded");
                return;
            }

            _loaded = false;
            Debug.Log("[Ads stand-in] RewardBasedVideoAd.Show " + _adUnitId + ": reward " + RewardAmount + " " + RewardType);
            EngineLoop.QueueSdkAnswer(() =>
            {
                OnAdRewarded?.Invoke(this, new Reward { Type = RewardType, Amount = RewardAmount });
                OnAdClosed?.Invoke(this, EventArgs.Empty);
            });
        }
    }
}
