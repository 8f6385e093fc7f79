/*
 * A scene-placed FTUE step. It starts on enable, or when FTUEManager raises its extra enable
 * event, if the current step lies within its bounds and CanTrigger allows it. Starting invokes
 * OnStart and, if waitStart is set, waits until _waitingStart is cleared. It then opens an
 * additive FTUE scene or plays a narrative, shows its object, registers with the manager and can
 * pause the minigame. Finishing comes from the narrative end, a button tap, an empty trigger or an
 * outside call. It undoes those effects, can step the FTUE, records the trigger as seen and fires
 * OnComplete and analytics.
 */
using SceneManagement;
using AnalyticsSystem;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using NarrativesSystem;
using ApplangaSDK.Unity;

public class FTUETrigger : MonoBehaviour, ITriggerInfo
{
    public string TriggerID;
    [Tooltip("Trigger that must be activated before this one can engage")]
    public string PreTriggerID;
    [SerializeField] [Tooltip("Dont show this ftue if the main ftue already showed")]
    private bool _dontShowAfterForcedFTUE;
    [Header("Options To Trigger")]
    [SerializeField] [EnumSearch(typeof(SceneIndexEnum))]
    private SceneIndexEnum _ftueScene = SceneIndexEnum.None;
	public int minFtueStep;
    public int maxFtueStep;
    public bool resetTriggerOnLoad;
    public bool extraEnableEvent;
    [SerializeField]
    private bool _triggerOnEnable = true;
    [SerializeField]
    private GameObject _ftueObject;
    [SerializeField]
    private bool _finishTriggerOnObjectTap;
    [NarrativeField]
    public string ftueNarrative;
    public bool emptyTrigger;
    public bool stopMinigameTime;

    [Header("FTUE Management")]
    public bool stepFtueOnShow;
    public EFTUEFunnelStep funnelStepOnFinish;
    public GameObject clickObjectOnFinish;

    public UnityEvent OnStart;
    public bool waitStart;
    public UnityEvent OnComplete;

    bool isTriggerActive;
    bool isApplicationQuitting;

    private void OnEnable()
    {
        if (isTriggerActive == false)
        {
            // Starting on enable is suppressed while the first minigame has a banner. A missing
            // MGController counts as no banner.
            bool minigameHasBanner = Singleton<MGController>.Instance != null && Singleton<MGController>.Instance.FirstMinigameHasBanner();
            if (minigameHasBanner == false)
                if (_triggerOnEnable == true)
                    EvaluateTrigger();
        }

        if (extraEnableEvent)
        {
            // Subscribed on each enable and removed in OnDisable, so the handler is attached only
            // while enabled.
            Singleton<FTUEManager>.Instance.extraTriggerEnableEvent += extraTriggerEnable;
        }

        if (_ftueObject != null && _finishTriggerOnObjectTap)
        {
            var button = _ftueObject.GetComponentInChildren<Button>();
            if (button != null)
            {
                // A tap on the first child button of the object finishes the trigger.
                // OnTriggerFinish ignores the call when the trigger is not active.
                button.onClick.AddListener(OnTriggerFinish);
            }
        }
	}

    private void OnDisable()
    {
        if (extraEnableEvent && !isApplicationQuitting)
        {
            Singleton<FTUEManager>.Instance.extraTriggerEnableEvent -= extraTriggerEnable;
        }
    }

    private void OnApplicationQuit()
    {
        isApplicationQuitting = true;
    }

    void extraTriggerEnable()
    {
        if (isTriggerActive == false)
        {
            EvaluateTrigger();
		}
    }

    public void EvaluateTrigger()
    {
		int step = Singleton<FTUEManager>.Instance.FtueStep;
        if (step < minFtueStep)
            return;

        // A maxFtueStep of zero or less means no upper bound. Min 3 with max 5 accepts steps 3 to
        // 5.
        if (maxFtueStep > 0 && step > maxFtueStep)
            return;

        // Optional triggers stop once the step reaches the end-of-forced-FTUE constant.
        if (_dontShowAfterForcedFTUE && step >= Constants.FTUE_EndForcedStep)
            return;

        if (Singleton<FTUEManager>.Instance.CanTrigger(this))
        {
			// Cleared after the first start, so later checks on this instance go by the seen map
			// alone. A reloaded scene brings back the serialized value.
			resetTriggerOnLoad = false;
            // With waitStart set, OnTrigger holds after OnStart until something such as
            // MoveMapAndEndWait sets this flag to false.
            _waitingStart = waitStart;
			StartCoroutine(OnTrigger());
        }

    }

    bool _waitingStart = false;
    IEnumerator OnTrigger()
    {
        // Set first so OnEnable and the extra enable event do not start the trigger again while it
        // runs.
        isTriggerActive = true;

        if (OnStart != null)
		{
			OnStart.Invoke();
			// Checked once per frame. Nothing after OnStart runs until the flag clears.
			while(_waitingStart)
			{
				yield return null;
			}
		}

		// An FTUE window scene takes precedence over a narrative, and the scene model carries this
		// trigger to that window.
		if (_ftueScene != SceneIndexEnum.None)
        {
            FTUEWindowSceneModel ftueWindowModel = new FTUEWindowSceneModel();
            ftueWindowModel.trigger = this;
            ftueWindowModel.sceneIndex = _ftueScene;
            SceneTransitionManager.Instance.AddScene(_ftueScene, ftueWindowModel, false);
        }
        else if (string.IsNullOrEmpty(ftueNarrative) == false)
        {
            if (CaseBoardNodesHandler.Instance != null)
            {
                // Waits until the case board is initialized and its camera has stopped moving
                // before the narrative starts.
                while (!CaseBoardNodesHandler.Instance.IsInitialized || CaseBoardNodesHandler.Instance.IsMovingCamera())
                {
                    yield return null;
                }
            }

            NarrativeConfig config = NarrativesManager.Instance.GetNarrativeConfig(ftueNarrative, this).Clone();
            // The end of the narrative finishes the trigger through narrativeFinish.
            config.OnComplete += narrativeFinish;
            NarrativesManager.Instance.StartNarrative(config);
        }

        if (_ftueObject != null)
            _ftueObject.SetActive(true);

		Singleton<FTUEManager>.Instance.RegisterActiveFTUE(this);

        if (stopMinigameTime)
            Singleton<MGController>.Instance.RequestPauseGame();

        // An empty trigger finishes at once, after it has registered, so it is still recorded as
        // seen.
        if (emptyTrigger)
        {
            OnTriggerFinish();
        }
    }

    IEnumerator narrativeFinish()
    {
        OnTriggerFinish();

        yield break;
    }

	public void OnTriggerFinish()
    {
        // The active check means the button, the narrative end and the empty-trigger path finish
        // the trigger only once per start.
        if (isTriggerActive)
        {
            if (_ftueObject != null)
                _ftueObject.SetActive(false);

            if (_ftueScene != SceneIndexEnum.None)
                SceneTransitionManager.Instance.CloseCurrentAdditiveScene();

            if (stepFtueOnShow)
				FTUEManager.Instance.StepFtue();

			// Unregistering raises and saves the seen count that later CanTrigger checks read.
			Singleton<FTUEManager>.Instance.UnregisterActiveFTUE(this);

            // Cleared before OnComplete runs, so anything OnComplete enables sees this trigger as
            // inactive.
            isTriggerActive = false;

			if (OnComplete != null)
				OnComplete.Invoke();

            if (clickObjectOnFinish != null)
                StartCoroutine(FakeClickUtility.CoClickButton(clickObjectOnFinish));

            // Resumes the minigame that was paused when the trigger started.
            if (stopMinigameTime)
                Singleton<MGController>.Instance.RequestResumeGame();

            if (funnelStepOnFinish != EFTUEFunnelStep.eNone)
                AnalyticsManager.Instance.FTUEFunnelEvent(funnelStepOnFinish);
        }
    }


    #region  
    /*-------------ITriggerInfo Start-----------------*/
    public string GetTriggerID()
    {
        return TriggerID;
    }

    public string GetPreTriggerID()
    {
        return PreTriggerID;
    }

    public bool GetResetTriggerOnLoad()
    {
        return resetTriggerOnLoad;
    }

    public FTUETrigger GetTrigger()
    {
        return this;
    }
    /*-------------ITriggerInfo End-----------------*/
    #endregion

    #region Extra Management
    
    public void ClickFirstCard ()
    {
		// Fake-clicks the first card of the staff tray if there is one.
		GameObject firstCard = StaffTrayWindowHandler.Instance.GetFirstCard();
        if (firstCard != null)
            StartCoroutine(FakeClickUtility.CoClickButton(firstCard));
	}

    public void GiveFreeGacha ()
    {
        // The waiting screen covers the grant request, and both callbacks hide it.
        ScreenFadeController.Instance.ShowWaitingScreen();
        GameSparksManager.GrantGacha
        (
            GameSparksManager.s_commonGacha,
            1,
            () =>
            {
                ScreenFadeController.Instance.HideWaitingScreen();

                //Show the gacha window
                GachaWindowSceneModel gachaModel = new GachaWindowSceneModel();
                gachaModel.sceneIndex = SceneIndexEnum.GachaScreen;
                gachaModel.OpenGachaId = GameSparksManager.s_commonGacha;
                gachaModel.onClose += ()=> 
                {          
                    // Closing the gacha window raises the manager's extra enable event, so waiting
                    // triggers check again.
                    Singleton<FTUEManager>.Instance.ExtraEnableEvent();
                };
                SceneTransitionManager.Instance.AddScene(SceneIndexEnum.GachaScreen, gachaModel, false);
            },
            () =>
            {
                ScreenFadeController.Instance.HideWaitingScreen();

                GenericConfirmationPopupModel gachaErrorMessageModel = new GenericConfirmationPopupModel()
                {
                    msgKey = Applanga.GetString(Constants.KEY_E_GachaOpening, Constants.KEY_E_GachaOpening),
                    sceneIndex = SceneIndexEnum.GenericConfirmationPopUp,
                    onClose = () =>
                    {
                        //Dont lose the granted gacha
                        GameSparksManager.Instance.RemoveLastQueuedItem();
                        // Calls itself again, which shows the waiting screen and repeats the
                        // request. This repeats each time the grant fails and the popup is closed.
                        GiveFreeGacha();
                    },
                    closeButtonKey = Applanga.GetString(Constants.KEY_C_Retry, Constants.KEY_C_Retry)
                };

                SceneTransitionManager.Instance.AddScene(SceneIndexEnum.GenericConfirmationPopUp, gachaErrorMessageModel, false);
            }
        );
    }

    public void KillTray ()
    {
        if (StaffTrayWindowHandler.Instance != null)
            StaffTrayWindowHandler.Instance.gameObject.SetActive(false);
    }

	public void MoveMap()
	{
		StartCoroutine(MoveMapAndEndWait());

	}

	IEnumerator MoveMapAndEndWait()
	{
		// Waits for the forced camera move toward clickObjectOnFinish, then releases a trigger
		// held after OnStart by waitStart.
		yield return DistrictsHandler.Instance.ForceMoveCamera(clickObjectOnFinish.transform.position);
		_waitingStart = false;
	}

    public void ForceNarrativeNextStep()
    {
        NarrativesManager.Instance.PlayNextStep();
    }

    #endregion

}
