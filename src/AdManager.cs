using System.Collections;
using System.Collections.Generic;
using SaveSystem;
using GoogleMobileAds.Api;
using TimeManagement;
using UnityEngine;
using ApplangaSDK.Unity;
using AnalyticsSystem;

/// <summary>
/// Singleton that loads and shows AdMob interstitials and rewarded videos, counts videos watched
/// against a configured cap, and pays the video reward in currency; ad callbacks are marshalled
/// onto the main thread through a queue drained in Update.
/// </summary>
public class AdManager : Singleton<AdManager>
{
    public static string PremiumAdStoreItemID = "PremiumVideoAd";
    public static string RegularAdStoreItemID = "RegularVideoAd";
    public static string Store_Watch_VideoAd_Key = "Watch_Video_Ad";

    private const float _maxVideoDuration = 30.0f;

    // Production IDs 

    private const string _AdMOB_REGULAR_INTERSTITIAL_ID = "";
    private const string _AdMOB_PREMIUM_INTERSTITIAL_ID = "";

    private const string _AdMOB_REGULAR_VIDEO_ID = "<ADMOB_REGULAR_VIDEO_AD_UNIT_ID>";
    private const string _AdMOB_PREMIUM_VIDEO_ID = "<ADMOB_PREMIUM_VIDEO_AD_UNIT_ID>";

    private const string _AdMOB_TEST_REGULAR_INTERSTITIAL_ID = "ca-app-pub-3940256099942544/1033173712";
    private const string _AdMOB_TEST_REGULAR_VIDEO_ID = "ca-app-pub-3940256099942544/5224354917";
    private enum RewardTypes { none = -1, gold, coins }
    /// <summary>
    /// Keys are lower case because GiveReward lowers the reward type before lookup; both "gold" and
    /// "coins" credit hard currency.
    /// </summary>
    private static Dictionary<string, ECurrencyTypes> _currencyRewardHashMap = new Dictionary<string, ECurrencyTypes>()
    {
        { "gold", ECurrencyTypes.eHardCurrency },
        { "coins", ECurrencyTypes.eHardCurrency }
    };

    // Limited Ads Save values
    [HideInInspector] public System.Action OnAdsSeenReset;
    /// <summary>
    /// Saved through PartialSave, so the count survives restarts; it is reset to zero only by
    /// ResetAdsWatched.
    /// </summary>
    [SaveData] private int _adsSeen = 0;
    private TimedTask _adsTimerTask = null;


    // Stores state machine values
    private bool _adFetched = false;    // AdMOb loaded an interstitialAd and it can be shown
    private bool _videoAdFetched = false;// AdMOb loaded a RewardVideoAd and it can be shown
    private bool _rewardBasedEventHandlerSet = false;
    private bool _isPremium = false; // Current Ad that is loaded is premium or not (Changes the currency assigned)
    private string _appId = "<ADMOB_APP_ID>";


	/// <summary>
	/// Empty while no reset timer is running, which is the case whenever no ad has been counted
	/// since the last reset.
	/// </summary>
	public string TimerBeforeReset => _adsTimerTask != null ? _adsTimerTask.GetTimeLeftText() : string.Empty;

    // Main Thread closure
    /** List of actions that Because of Unity (Main) Threads. this list is used to execute stuff
        that is asynchronous. (Unless otherwise noted you most likely can't touch Unity stuff from a different thread.)
    */
    Queue<System.Action> _executeOnMainThread = new Queue<System.Action>();
    /// <summary>
    /// Set before every enqueue so Update knows to drain; Update clears it once the queue is empty.
    /// </summary>
    bool _actionInQueue = false;

    // Start setup
    private void Awake()
    {
        // The saved timer can only be looked up once the splash load has finished, so it is picked
        // up here rather than in Awake.
        SplashSceneLoader.OnPostLoad += OnPostLoad;
    }

    private void Start()
	{
		// Initialize  MobileAds
		MobileAds.Initialize(_appId);
	}

    private void OnPostLoad()
	{
		// Resumes a reset timer saved by an earlier session; if none exists the counter stays as
		// loaded until the next AdSeen starts one.
		_adsTimerTask = TimeManager.Instance.GetTaskWithId("AdsTimer");
        if (_adsTimerTask != null)
		{
			StartCoroutine(_adsTimerTask.ResumeTask(ResetAdsWatched));
		}
	}

    public void ShowInterstitialAd(bool isPremium)
    {
        // Stored for the reward handler, which picks the premium or normal gold source from this
        // flag when the reward arrives later.
        _isPremium = isPremium;
        
		string interstitialID = string.Empty;
        if (isPremium)
        {
            interstitialID = string.Empty;
        }

        // Create the new Ad
        InterstitialAd interstitialAd = GenerateInterstitialAd(interstitialID);
        DisplayInterstitialAdWhenReady(interstitialAd);
    }

    public void ShowRewardVideo(bool isPremium)
    {
        _isPremium = isPremium;
        
		// The premium flag selects the ad unit here and the gold source in GiveReward.
		string videoID = _AdMOB_REGULAR_VIDEO_ID;
        if (isPremium)
        {
            videoID = _AdMOB_PREMIUM_VIDEO_ID;
        }

        // Create the new Ad
        RewardBasedVideoAd core = GenerateRewardVideoAd(videoID);
        PlayRewardVideoWhenReady(core);

       	// Counted when the video is requested, not when the reward arrives, so a failed or skipped
       	// video still uses up one of the allowed views.
       	AdSeen();
    }

    public void AdSeen()
    {
        // Every view restarts the timer, so the cap resets only after the configured hours pass
        // with no further view.
        _adsSeen = _adsSeen + 1;
        if (_adsTimerTask == null)
		{
			_adsTimerTask = new TimedTask();
			_adsTimerTask.Hours = GlobalConfigManager.Instance.Ads.timeToReceiveNewAds;
			StartCoroutine(_adsTimerTask.StartTask(ResetAdsWatched));
			TimeManager.Instance.AddTask("AdsTimer", _adsTimerTask);
		}
		else
		{
			_adsTimerTask.RestartTask();
		}

        // Saved immediately so closing the app cannot undo the count.
        SaveDataManager.Instance.PartialSave(this);
    }

    public bool CanWatchAds()
    {
        // With maxAdsToSee 3, views are allowed while the counter is 0, 1 or 2 and refused at 3.
        return (_adsSeen < GlobalConfigManager.Instance.Ads.maxAdsToSee);
    }

    public void ResetAdsWatched()
    {
        _adsSeen = 0;
        SaveDataManager.Instance.PartialSave(this);
		// Removing the task and nulling the field lets the next AdSeen create a fresh timer
		// instead of restarting this one.
		TimeManager.Instance.RemoveTask("AdsTimer");
		_adsTimerTask = null;
        OnAdsSeenReset?.Invoke();
    }

    // Event Setup (Bunch of delegates we listen to)
    private void adMobListeners(InterstitialAd intersitialAd)
    {
        // Show Ad when Prepared
        intersitialAd.OnAdOpening += HandleOnAdOpened;
        intersitialAd.OnAdClosed += HandleOnAdClosed;
        intersitialAd.OnAdLoaded += HandleOnAdLoaded;
        intersitialAd.OnAdFailedToLoad += HandleOnAdFailedToLoad;
    }

    /// <summary>
    /// Registered only once, from GenerateRewardVideoAd, because the rewarded video object is a
    /// shared instance and adding handlers on every load would fire each callback several times.
    /// </summary>
    private void adMobListeners(RewardBasedVideoAd videoAd)
    {
        videoAd.OnAdLoaded += HandleOnVideoAdLoaded;
        videoAd.OnAdClosed += HandleOnAdClosed;
        videoAd.OnAdFailedToLoad += HandleOnVideoAdFailedToLoad;
        videoAd.OnAdRewarded += HandleRewardBasedVideoRewarded;
    }

    // We need to execute all of our actions within the main Unity's thread
    public virtual void Update()
    {
        // Actions enqueued while draining run in the same pass, since the loop checks Count again
        // each time round.
        if (_actionInQueue)
        {
            while (true)
            {
                System.Action action;
                lock (_executeOnMainThread)
                {
                    if (_executeOnMainThread.Count <= 0) { _actionInQueue = false; break; }
                    action = this._executeOnMainThread.Dequeue();
                }
                action.Invoke();
            }
        }
    }

    private void EnqueueOnMainThread(System.Action action)
    {
        lock (_executeOnMainThread)
        {
            _executeOnMainThread.Enqueue(action);
            _actionInQueue = true;
        }
    }


    // Track Application changes
    // -------------- Begin Lifecycle handling -------------- //
    public void ManageLockScreen(bool manage)
    {
        // Execute actions in the main Unity Thread (cannot call Unity API from different threads in mobile devices)
        // Only the waiting screen change is deferred to the main thread; the mute below runs on
        // the calling thread.
        EnqueueOnMainThread(() => { InternalManageScreen(manage); });
        
        // Make sure we mute audio when in fullScreenAd
        MAAudioManager.Instance.MuteAll(manage);
    }

    void InternalManageScreen(bool manage)
    {
        if (manage)
        {
            ScreenFadeController.Instance.ShowWaitingScreen();
        }
        else
        {
            ScreenFadeController.Instance.HideWaitingScreen();
        }
    }
    // -------------- End Lifecycle handling -------------- //

    // AdMOb Event Handler Methods
    // -------------- Start AdMOb Event Handling -------------- //
    // Generic AdMOb event Handlers
    public void HandleOnAdOpened(object sender, System.EventArgs args)
    {
        ManageLockScreen(true);
    }

    public void HandleOnAdClosed(object sender, System.EventArgs args)
    {
        ManageLockScreen(false);
        // Stops the safety timer so it cannot hide the waiting screen again after the ad has
        // already closed it.
        ManageDisplayVideoAdSafety(false);
    }

    // Interstitial Ad Event Handlers
    public void HandleOnAdLoaded(object sender, System.EventArgs args)
    {
        _adFetched = true;
    }

    public void HandleOnAdFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
        EnqueueOnMainThread(StopWaitingForAds);
        ManageLockScreen(false);
    }

    // Video Ad Event Handlers
    private IEnumerator DisplayInterstitialAd(InterstitialAd interstitialAd)
    {
        while(!_adFetched)
        {
            yield return null;
        }

        // Reset before showing so the next interstitial waits for its own load event.
        _adFetched = false;
        interstitialAd.Show();
    }

    public void HandleOnVideoAdLoaded(object sender, System.EventArgs args)
    {
        _videoAdFetched = true;
    }

    /// <summary>
    /// Besides the error popup queued below, videoAdNotCompleted shows its own popup, so a load
    /// failure brings up two.
    /// </summary>
    public void HandleOnVideoAdFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
        // Admob failed to load means as well that the ad didn't complete or that the provider couldn't load an impression
        // In that case the video didn't succeed and give the player a GUI telling about a failure
        // Execute actions in the main Unity Thread (cannot call Unity API from different threads in mobile devices)
        EnqueueOnMainThread(() =>
        {
            videoAdNotCompleted();
            StopWaitingForAds();
            ManageDisplayVideoAdSafety(false);

            string failedToLoadAdMessage = Applanga.GetString(Constants.KEY_E_Store_AdLoadingFailed, Constants.KEY_E_Store_AdLoadingFailed);
            ScreenFadeController.Instance.ShowErrorPopup(failedToLoadAdMessage, null, null, null);
        });
    }

    public void HandleRewardBasedVideoRewarded(object sender, Reward args)
    {
        // Execute actions in the main Unity Thread (cannot call Unity API from different threads in mobile devices)
        // The reward is deferred to the main thread because the currency change and any error
        // popup touch Unity objects.
        EnqueueOnMainThread(() => { GiveReward(args); });
    }

    void GiveReward(Reward args)
    {
        double amount = args.Amount;
        // Lowered so a reward type of "Gold" or "COINS" still matches the lower case keys.
        string type = args.Type.ToLower();

        if (_currencyRewardHashMap.ContainsKey(type))
        {
            var currency = _currencyRewardHashMap[type];
            EGoldSources source = _isPremium ? EGoldSources.eAdPreminm : EGoldSources.eAdNormal;

            // The amount arrives as a double and is narrowed to float for the profile.
            Singleton<PlayerProfile>.Instance.ModifyCurrency(currency, (float) amount, false, source);
        }
        else
        {
            // A reward type missing from the map pays nothing and shows an error instead.
            string failedToLoadAdMessage = Applanga.GetString(Constants.KEY_E_Store_AdRewardFailed, Constants.KEY_E_Store_AdRewardFailed);
            ScreenFadeController.Instance.ShowErrorPopup(failedToLoadAdMessage, null, null, null);
        }
    }
    // -------------- End AdMOb Event Handling -------------- //

    // Ads Methods that must be executed on the Game Loop using asynchronous functions
    // -------------- Start Game Loop Methods -------------- //
    // Interstitial Compatible Methods
    private IEnumerator PlayLoadedRewardVideo(RewardBasedVideoAd videoAd)
    {
        // Start and bunch of stuff in case the video never reports adLoaded so we close the lock level
        ManageLockScreen(true);

        // Check if AdMob fired the OnAddLoadedEvent and enable (and the internet is Reachable)
        float safetyTimer = 0.0f;

        // if video isn't loaded yet, if the video is longer than 30 seconds, or if the internet connection if off backout
        while ((!_videoAdFetched || !videoAd.IsLoaded()) && safetyTimer < _maxVideoDuration && Application.internetReachability != NetworkReachability.NotReachable)
        {
            // Scaled delta time, so with a time scale of zero this wait never reaches the limit
            // and ends only on load or on losing the connection.
            safetyTimer += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        // Cleared so a later request cannot reuse this load event.
        _videoAdFetched = false;

        // if video loaded properly then play it
        if (videoAd.IsLoaded())
        {
            // Lock Level manager will only allow a certain amount of time for an ad to be played over the Safety
            yield return new WaitForEndOfFrame();
            // Started just before Show so the waiting screen is released after 30 seconds even if
            // no close event ever arrives.
            ManageDisplayVideoAdSafety(true);

            videoAd.Show();
        }
        else
        {
            // Reached on timeout or lost connection; the lock screen is released and the player
            // told the video was not completed.
            videoAdNotCompleted();
        }
    }

    // If a Video Ad is going to be displayed we don't stop the Update Methods for everything unity, instead we need
    // all the update actions to be executed (including the different thread support), but if the screen position button UP is nto detected
    // the update action is going to wait for the end of the add stop and destroy it.
    public void ManageDisplayVideoAdSafety(bool manage)
    {
        // Execute the Fade Out/In action's on the Unity Main Thread
        EnqueueOnMainThread(() =>
        {
            // Lock Level manager will only allow a certain amount of time for an ad to be played over the Safety
            if (manage)
                this.StartCoroutine("SafetyUnityInputEnabler");
            else
                this.StopCoroutine("SafetyUnityInputEnabler");
        });
    }

    /// <summary>
    /// Started and stopped by name, so it must stay a parameterless method with this exact name.
    /// </summary>
    IEnumerator SafetyUnityInputEnabler()
    {
        float timer = 0.0f;
        while (timer < _maxVideoDuration)
        {
            // Unscaled time, so the 30-second limit still runs out if the game's time scale is
            // zero during the ad.
            timer += Time.unscaledDeltaTime;
            yield return null;
        }
        ManageLockScreen(false);
    }

    // Logic to recover if the video ad couldn't get completed
    void videoAdNotCompleted()
    {
        ManageLockScreen(false);
        string content = Applanga.GetString(Constants.KEY_E_Store_AdVideoIncomplete, Constants.KEY_E_Store_AdVideoIncomplete);
        ScreenFadeController.Instance.ShowErrorPopup(content, null, null, null);
    }

    // General Game Loop methods
    public void StopWaitingForAds()
    {
        // Stopping by name affects only coroutines that were started by name, as the two WhenReady
        // methods do.
        StopCoroutine("PlayLoadedRewardVideo");
        StopCoroutine("DisplayInterstitialAd");
    }

    public void DisplayInterstitialAdWhenReady(InterstitialAd interstitialAd)
    {
        // Any earlier wait is stopped first so two ads cannot queue to show one after the other.
        StopWaitingForAds();
        StartCoroutine("DisplayInterstitialAd", interstitialAd);
    }

    protected void PlayRewardVideoWhenReady(RewardBasedVideoAd videoAd)
    {
        StopWaitingForAds();
        StartCoroutine("PlayLoadedRewardVideo", videoAd);
    }
    // -------------- End Game Loop Methods -------------- //

    // Ads Methods that can be executed without waiting for game loop methods
    // -------------- Start Regular methods -------------- //
    private InterstitialAd GenerateInterstitialAd(string adUnitID)
    {
        InterstitialAd intersitialAd = new InterstitialAd(adUnitID);
        adMobListeners(intersitialAd);
        AdRequest request = new AdRequest.Builder().Build();
        intersitialAd.LoadAd(request);

        return intersitialAd;
    }

    private RewardBasedVideoAd GenerateRewardVideoAd(string adUnitID)
    {
        // The rewarded video is a shared instance, so handlers are added only on the first call.
        RewardBasedVideoAd videoAd = RewardBasedVideoAd.Instance;
        if (!_rewardBasedEventHandlerSet)
        {
            adMobListeners(videoAd);
            _rewardBasedEventHandlerSet = true;
        }

        AdRequest request = new AdRequest.Builder().Build();
        videoAd.LoadAd(request, adUnitID);

       return videoAd;
    }
    // -------------- End Regular Methods -------------- //
}
