/*
 * Runs the main district scene within the scene management framework. A one-time init sets up
 * analytics, social login and the UI camera. Post-loading checks sector completion, processes
 * pending server requests, then chains the start-of-session pop-ups. Static members let other code
 * block map input, register open windows and run a one-shot callback when loading ends. The back
 * action unwinds in layers: an additive scene first, then the most recently registered window,
 * then a quit confirmation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ApplangaSDK.Unity;
using DailyRewardsSystem;
using SceneManagement;
using UnityEngine;

public class DistrictSceneController : SceneController {
    /// <summary>
    /// Reset in Awake and set only at the end of OnPostLoading, so it is false while the scene is
    /// still loading.
    /// </summary>
    public static bool s_sceneLoaded;
    /// <summary>
    /// One-shot: invoked once at the end of post-loading and then cleared.
    /// </summary>
    public static Action OnSceneLoaded = null;
    /// <summary>
    /// Set by district presenters while the camera moves during an unlock or a forced move.
    /// </summary>
    public static bool ForceBlockMap = false;

    /// <summary>
    /// Used as a stack of open windows: the back action hides the last one registered.
    /// </summary>
    static private List<IWindowHandler> s_openWindows = new List<IWindowHandler>();

    [SerializeField] private string _quitMsgLocKey = "Common.QuitMsg";

    private string c_archiveTutorialId = "FTUE_ArchiveScreen_00";
    public Camera uiCamera;
    /// <summary>
    /// Holds the next step of the pop-up chain and is run from OnFocus; each step replaces or
    /// clears it.
    /// </summary>
    private Action checkForNextPopup;

    void Awake() {
        s_sceneLoaded = false;
    }


    /// <summary>
    /// Setup runs only on the first call; later calls end at once.
    /// </summary>
    public override IEnumerator InitSequence(SceneModel model) {
        if (!_isInitialized) {
            _sceneModel = model;
            Singleton<AnalyticsSystem.AnalyticsManager>.Instance.MainScreenLoadedEvent();
            Singleton<SocialManager>.Instance.Init();
            Singleton<SocialManager>.Instance.login();
            UiCameraHelper.s_uiCamera = uiCamera;
            _isInitialized = true;
        }

        yield break;
    }

    public override IEnumerator OnPostLoading() {
        Singleton<DistrictsHandler>.Instance.CheckSectorsCompletion();
        yield return Singleton<GameSparksManager>.Instance.ProcessPendingRequestsInternal();
        // Pop-ups are held back when a headquarters upgrade has just unlocked or any district is
        // waiting for a sector upgrade.
        bool anyUpgradeUnlocked = Singleton<HeadquartersSystem.HeadquartersManager>.Instance.CheckForUpgradeUnlock();
        anyUpgradeUnlocked = anyUpgradeUnlocked || Singleton<DistrictsHandler>.Instance.IsAnyDistrictWaitingForSectorUpgrade();
        
        // The order is starter pack, then daily rewards, then pending gachas, and each one is
        // tried only if the one before showed nothing. When the starter pack appears, the rest is
        // deferred to OnFocus: the first focus tries daily rewards, and if they open, the next
        // focus runs the gacha check.
        if (!anyUpgradeUnlocked && FTUEManager.Instance.FtueStep >= Constants.FTUE_FirstEntryToPartner) {
            if (!CheckForStarterPack()) {
                if (!CheckForDailyRewards()) {
                    Singleton<PlayerProfile>.Instance.CheckPendingGachas(false);
                }
            } else {
                checkForNextPopup = () => {
                    if (!CheckForDailyRewards()) {
                        Singleton<PlayerProfile>.Instance.CheckPendingGachas(false);
                        checkForNextPopup = null;
                    } else {
                        checkForNextPopup = () => {
                            Singleton<PlayerProfile>.Instance.CheckPendingGachas(false);
                            checkForNextPopup = null;
                        };
                    }
                };
            }
        }


        DistrictSceneModel proxyModel = _sceneModel as DistrictSceneModel;
        if (proxyModel != null) {
            if (proxyModel.showPoliceStationPopup) {
                Singleton<DistrictsHandler>.Instance.GetCurrentPoliceStation().OpenStationScreen();
            }
        }

        if (OnSceneLoaded != null) {
            OnSceneLoaded.Invoke();
            OnSceneLoaded = null;
        }

        s_sceneLoaded = true;
        yield return base.OnPostLoading();
    }

    /// <summary>
    /// Ignored until the scene is initialised or while a transition is not available.
    /// </summary>
    public override void OnBackTransition() {
        if (_isInitialized && Singleton<SceneTransitionManager>.Instance.IsAvailableForTransition()) {
            if (Singleton<SceneTransitionManager>.Instance.IsAnyAdditiveSceneActive()) {
                Singleton<SceneTransitionManager>.Instance.CloseCurrentAdditiveScene();
            } else {
                if (s_openWindows.Count > 0) {
                    var win = s_openWindows[s_openWindows.Count - 1];
                    win.HideWindow();
                    s_openWindows.Remove(win);
                } else {
                    // The localisation key also serves as the fallback text; confirming quits the
                    // application and cancelling does nothing.
                    var model = new PopUpWindowSceneModel {
                        Description = Applanga.GetString(_quitMsgLocKey, _quitMsgLocKey),
                        OnCancel = null,
                        OnComplete = () => { Application.Quit(); },
                        sceneIndex = SceneIndexEnum.GoToStorePopup
                    };

                    Singleton<SceneTransitionManager>.Instance.AddScene(SceneIndexEnum.GoToStorePopup, model);
                }
            }
        }
    }

    public static void RegisterWindowHandler(IWindowHandler win) {
        s_openWindows.Add(win);
    }

    public static void UnregisterWindowHandler(IWindowHandler win) {
        s_openWindows.Remove(win);
    }

    /// <summary>
    /// Additive scenes count as open windows too.
    /// </summary>
    public static bool IsAnyWindowOpen() {
        return s_openWindows.Count > 0 || Singleton<SceneTransitionManager>.Instance.IsAnyAdditiveSceneActive();
    }

    /// <summary>
    /// Runs the pending pop-up step, if any, each time the scene regains focus.
    /// </summary>
    public override void OnFocus() {
        FTUEManager.Instance.ExtraEnableEvent();
        if (checkForNextPopup != null) {
            checkForNextPopup();
        }
    }

    #region POPUP SYSTEM METHODS

    /// <summary>
    /// Tries the end-of-tutorial, after-second-partner and station-level-3 events in that order and
    /// shows the starter pack for the first one that qualifies; nothing is shown once the pack has
    /// been bought. The second event also needs at least two completed partner cases and the
    /// archive tutorial seen. The third uses the station of the latest active district.
    /// </summary>
    public bool CheckForStarterPack() {
        bool showedStarterPack = false;
        if (!TimeOfferManager.Instance.StarterPackBought) {
            //The FTUE needs to end to display the Starter Pack
            if (TimeOfferManager.Instance.CanShowStarterPackInEvent(TimeOfferManager.StaterPackShowEvents
                .EndTutorial)) {
                TimeOfferManager.Instance.ShowStarterPack(TimeOfferManager.StaterPackShowEvents.EndTutorial);
                showedStarterPack = true;
            } else if (TimeOfferManager.Instance.CanShowStarterPackInEvent(TimeOfferManager.StaterPackShowEvents
                           .AfterSecondPartner) &&
                       TimeOfferManager.Instance.PartnerCasesCompleted >= 2 &&
                       FTUEManager.Instance.SeenFTUEObjectCounter.ContainsKey(c_archiveTutorialId)) {
                TimeOfferManager.Instance.ShowStarterPack(TimeOfferManager.StaterPackShowEvents
                    .AfterSecondPartner);
                showedStarterPack = true;
                //STATION LVL 3
            } else if (TimeOfferManager.Instance.CanShowStarterPackInEvent(TimeOfferManager.StaterPackShowEvents
                           .PoliStationLevel3) &&
                       PoliceStationManager.Instance.GetStationData(PlayerProfile.Instance.LatestActiveDistrict).Level >=
                       3) {
                TimeOfferManager.Instance.ShowStarterPack(TimeOfferManager.StaterPackShowEvents
                    .PoliStationLevel3);
                showedStarterPack = true;
            }
        }

        return showedStarterPack;
    }

    /// <summary>
    /// True only when a reward can be claimed and the screen actually opened.
    /// </summary>
    private bool CheckForDailyRewards() {
        if (DailyRewardsManager.Instance.CanClaimDailyReward()) {
            return DailyRewardsManager.Instance.OpenDailyRewardScreen();
        }

        return false;
    }

    #endregion
}
