/*
 * Runs the case board scene: a one-time init sequence, back-button handling and a static stack of
 * open windows shared by every instance. InitSequence stores the model, sets the UI camera for
 * scaling, sends analytics, waits for pending requests and applies FTUE steps. OnBackTransition
 * checks, in order, the FTUE blocker, an additive scene, the top window and the FTUE gate before
 * loading the district scene.
 */
using System.Collections;
using System.Collections.Generic;
using AnalyticsSystem;
using UnityEngine;

public class CaseBoardSceneController : SceneManagement.SceneController
{
    public Camera uiCamera;

    /// <summary>
    /// Close callbacks in opening order, with the last one as the top window. The count runs apart
    /// from the list, so windows that only call OnOpenWindowCount still count as open.
    /// </summary>
    private static List<System.Action> s_openWindows = new List<System.Action>();
    private static int s_openWindowsCount = 0;

    public int minFtueStepUnblockBack;

    public override IEnumerator InitSequence(SceneManagement.SceneModel model)
    {
        // Guarded so a repeat call leaves the scene as it was set up the first time.
        if (_isInitialized == false)
        {
            _sceneModel = model;

            GetComponentInChildren<CaseDetailCard>(true).Initialize();

            // To enable the UI scale overrider
            UiCameraHelper.s_uiCamera = uiCamera;

            Singleton<AnalyticsManager>.Instance.MainScreenLoadedEvent();

            // The sequence waits here until pending requests are processed.
            yield return Singleton<GameSparksManager>.Instance.ProcessPendingRequestsInternal();

            // Pending gachas are checked only between these two FTUE steps.
            if (Singleton<FTUEManager>.Instance.FtueStep > Constants.FTUE_GrantedGacha &&
                Singleton<FTUEManager>.Instance.FtueStep < Constants.FTUE_ConsultantConclusionStep) //Skip notification if scene is conclusiones
            {
                Singleton<PlayerProfile>.Instance.CheckPendingGachas(true);
            }

            if (Singleton<FTUEManager>.Instance.FtueStep == Constants.FTUE_FirstEntryToPartner)
            {
                Singleton<AnalyticsManager>.Instance.FTUEFunnelEvent(EFTUEFunnelStep.eStep46);
                Singleton<FTUEManager>.Instance.StepFtue();
            }

            _isInitialized = true;
        }
    }

    public override void OnBackTransition()
    {
        // Does nothing until initialized, or while a transition is not allowed.
        if (_isInitialized && Singleton<SceneManagement.SceneTransitionManager>.Instance.IsAvailableForTransition())
        {
            FTUEBlocker blocker = GetComponent<FTUEBlocker>();

            if (blocker != null && !blocker.CanClick())
            {
                Singleton<FTUEManager>.Instance.ShowBlockNarrative();
                return;
            }

            if (Singleton<SceneManagement.SceneTransitionManager>.Instance.IsAnyAdditiveSceneActive())
            {
                Singleton<SceneManagement.SceneTransitionManager>.Instance.CloseCurrentAdditiveScene();
                return;
            }

            if (TryToCloseTopWindow())
            {
                return;
            }

            // Back stays blocked while the FTUE step is below minFtueStepUnblockBack.
            if (minFtueStepUnblockBack > Singleton<FTUEManager>.Instance.FtueStep)
            {
                return;
            }


            SceneManagement.SceneModel sceneModel = new SceneManagement.SceneModel();
            sceneModel.sceneIndex = SceneManagement.SceneIndexEnum.D0_RiverDistrict;
            Singleton<SceneManagement.SceneTransitionManager>.Instance.LoadScene(sceneModel.sceneIndex, sceneModel);
        }
    }

    public static void RegisterWindowHandler(System.Action closeCallback)
    {
        s_openWindowsCount++;
        s_openWindows.Add(closeCallback);
    }

    /// <summary>
    /// Decrements the count even when the callback is not in the list.
    /// </summary>
    public static void UnregisterWindowHandler(System.Action closeCallback)
    {
        s_openWindowsCount--;
        s_openWindows.Remove(closeCallback);
    }

    public static void OnOpenWindowCount()
    {
        s_openWindowsCount++;
    }

    public static void OnCloseWindowCount()
    {
        s_openWindowsCount--;
    }

    public static bool IsAnyWindowOpen()
    {
        return s_openWindowsCount > 0;
    }

    /// <summary>
    /// Closes the most recently registered window and returns true. With no registered windows it
    /// returns false, leaving count-only windows open.
    /// </summary>
    public static bool TryToCloseTopWindow()
    {
        if (s_openWindows.Count > 0)
        {
            System.Action closeCallback = s_openWindows[s_openWindows.Count - 1];
            // Removed after invoking; the count is lowered here only if the callback did not
            // unregister itself.
            closeCallback.Invoke();

            if (s_openWindows.Remove(closeCallback))
            {
                s_openWindowsCount--;
            }

            return true;
        }

        return false;
    }

    public override void OnFocus()
    {
        Singleton<FTUEManager>.Instance.ExtraEnableEvent();
    }
}
