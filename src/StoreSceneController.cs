/*
 * Opens the store as an additive scene and offers static helpers that send the player there.
 * InitSequence does its setup once per controller: it waits on a connection check, makes sure the
 * shared Purchaser exists and has started initializing, and keeps the window's camera off.
 * OnPostLoading then waits frame by frame until the Purchaser reports itself initialized. It then
 * shows the window with the purchaser and the requested tab, turns a camera back on and removes
 * the waiting screen.
 */
using System.Collections;

using UnityEngine;

using GameSparks.Api.Responses;

using SceneManagement;
using ApplangaSDK.Unity;

/// <summary>
/// Scene arguments: defaultTab is passed to the store window, and closeTray hides the staff tray
/// during the first InitSequence.
/// </summary>
public class StoreSceneModel : BaseWindowSceneModel
{
    public string defaultTab;
    public bool closeTray;
}
public class StoreSceneController : SceneController
{
    public GameObject windowHandlerObject;
    public Canvas windowMainCanvas;
    [Tooltip("If true it will use the UI Camera of the current Main Screen (CaseBoard or Map)")]
    public bool useUiCamera;

    IWindowHandler windowHandler;

    StoreSystem.Purchaser StorePurchaser;
    StoreSceneModel _storeSceneModel;

    const string _notEnoughHCDesc = "PopUp.Store.NotEnoughHard";
    const string _notEnoughSCForStaffDesc = "PopUp.Store.NotEnoughSoft";
    const string _notEnoughCardsDesc = "Error.Store.InsufficientCards";

    public override IEnumerator InitSequence(SceneModel model)
    {
        if (!_isInitialized)
        {
            // The camera stays off and the waiting screen stays on until OnPostLoading finishes,
            // so the window is not seen before the purchaser is ready.
            windowMainCanvas.worldCamera.enabled = false;
            Singleton<ScreenFadeController>.Instance.ShowWaitingScreen();
            yield return SplashSceneLoader.BlockerConnectionTest();

            _sceneModel = model;
            _storeSceneModel = _sceneModel as StoreSceneModel;
            // The purchaser is created on demand, and Init is called only if it has not yet
            // initialized. Init returns before the store answers, which is why OnPostLoading
            // waits.
            if (Singleton<StoreSystem.IAPManager>.Instance.Purchaser == null)
            {
                Singleton<StoreSystem.IAPManager>.Instance.FinishPurchaserInit();
            }
            StorePurchaser = Singleton<StoreSystem.IAPManager>.Instance.Purchaser;
            if (!StorePurchaser.IsInitialized())
            {
                StorePurchaser.Init();
            }

            if (_storeSceneModel.closeTray)
            {
                Singleton<StaffTrayWindowHandler>.Instance.HideWindow();
            }
            _isInitialized = true;
        }

        yield break;
    }

    public override IEnumerator OnPostLoading()
    {
        windowHandler = windowHandlerObject.GetComponent<IWindowHandler>();

        // When InitSequence has not done its setup, nothing happens and the window stays hidden.
        if (_isInitialized)
        {
            while (!StorePurchaser.IsInitialized())
            {
                yield return null;
            }

            string defaultTab = _storeSceneModel.defaultTab;

            // The window receives its arguments as an object array, purchaser first and tab
            // second.
            windowHandler.ShowWindow(new object[] { StorePurchaser, defaultTab });

            if (useUiCamera)
            {
                // With useUiCamera the canvas renders through the shared UI camera, so the camera
                // enabled below is that one rather than the one disabled in InitSequence.
                windowMainCanvas.renderMode = RenderMode.ScreenSpaceCamera;
                windowMainCanvas.worldCamera = UiCameraHelper.s_uiCamera;
            }
            windowMainCanvas.worldCamera.enabled = true;

            Singleton<ScreenFadeController>.Instance.HideWaitingScreen();
        }
    }

    public override void OnBackTransition()
    {
        // Back is ignored until setup has run, and while the transition manager is not available.
        if (_isInitialized && Singleton<SceneTransitionManager>.Instance.IsAvailableForTransition())
        {
            windowHandler.HideWindow();
            Singleton<SceneTransitionManager>.Instance.CloseCurrentAdditiveScene();
        }
    }

    public override void OnFocus()
    {
        if (SceneLights != null)
        {
            SceneLights.SetActive(true);
        }

        base.OnFocus();
    }

    /// <summary>
    /// useStaffSpecificDescription picks the staff wording over the generic insufficient-funds
    /// text. Confirming closes the current additive scene and opens the store on tab sc; cancel has
    /// no action.
    /// </summary>
    public static void DisplayNotEnoughSCPopUp(bool useStaffSpecificDescription)
    {
        string desc = useStaffSpecificDescription ? _notEnoughSCForStaffDesc : Constants.KEY_E_Store_InsuficientFunds;
        PopUpWindowSceneModel model = new PopUpWindowSceneModel
        {
            Description = Applanga.GetString(desc, desc),
            OnCancel = null,
            OnComplete = () =>
            {
                Singleton<SceneTransitionManager>.Instance.CloseCurrentAdditiveScene();
                StoreSceneModel storeSceneModel = new StoreSceneModel()
                {
                    sceneIndex = SceneIndexEnum.StoreScreen,
                    defaultTab = "sc"
                };
                Singleton<SceneTransitionManager>.Instance.AddScene(SceneIndexEnum.StoreScreen, storeSceneModel);
            },
            sceneIndex = SceneIndexEnum.GoToStorePopup,
        };

        Singleton<SceneTransitionManager>.Instance.AddScene(SceneIndexEnum.GoToStorePopup, model);
    }

    /// <summary>
    /// Same flow as DisplayNotEnoughSCPopUp, with the hard-currency text and the hc tab.
    /// </summary>
    public static void DisplayNotEnoughHCPopUp()
    {
        PopUpWindowSceneModel model = new PopUpWindowSceneModel
        {
            Description = Applanga.GetString(_notEnoughHCDesc, _notEnoughHCDesc),
            OnCancel = null,
            OnComplete = () =>
            {
                Singleton<SceneTransitionManager>.Instance.CloseCurrentAdditiveScene();
                StoreSceneModel storeSceneModel = new StoreSceneModel()
                {
                    sceneIndex = SceneIndexEnum.StoreScreen,
                    defaultTab = "hc"
                };
                Singleton<SceneTransitionManager>.Instance.AddScene(SceneIndexEnum.StoreScreen, storeSceneModel);
            },
            sceneIndex = SceneIndexEnum.GoToStorePopup,
        };

        Singleton<SceneTransitionManager>.Instance.AddScene(SceneIndexEnum.GoToStorePopup, model);
    }

    /// <summary>
    /// Same flow again, leading to the staff tab.
    /// </summary>
    public static void DisplayNotEnoughCardsPopUp()
    {
        PopUpWindowSceneModel model = new PopUpWindowSceneModel
        {
           Description = Applanga.GetString(_notEnoughCardsDesc, _notEnoughCardsDesc),
           OnCancel = null,
           OnComplete = () =>
           {
               Singleton<SceneTransitionManager>.Instance.CloseCurrentAdditiveScene();
               StoreSceneModel storeSceneModel = new StoreSceneModel()
               {
                   sceneIndex = SceneIndexEnum.StoreScreen,
                   defaultTab = "staff"
               };
               Singleton<SceneTransitionManager>.Instance.AddScene(SceneIndexEnum.StoreScreen, storeSceneModel);
           },
           sceneIndex = SceneIndexEnum.GoToStorePopup,
        };
        
        Singleton<SceneTransitionManager>.Instance.AddScene(SceneIndexEnum.GoToStorePopup, model);
    }
}
