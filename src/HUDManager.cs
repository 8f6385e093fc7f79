/*
 * Runs a minigame's in-game HUD: the timer label, the score, a row of multiplier bars and the hint
 * count, and it computes the end-of-game total. Callers reset it with InitHUD and show it with
 * ActivateHUD. OnRightAction and OnWrongAction drive the score and the multiplier, and
 * PauseHUD/ResumeHUD nest through a counter. PauseGame asks MGController to pause and opens the
 * pause scene, whose window handler then calls CallPauseGame, and later CallResumeGame, to fire
 * the listeners. GetTotalScore adds the time and hint bonuses, each scaled by the replay penalty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using DG.Tweening;

using AnalyticsSystem;


public class HUDManager : Singleton<HUDManager>
{
    #region Variables
    // Public
    /// <summary>
    /// Called on click pause and backbutton
    /// </summary>
    public event Action PauseListener;
    /// <summary>
    /// Called on click continue
    /// </summary>
    public event Action ResumeListener;

    /// <summary>
    /// Sum of the per-action scores earned so far; the time and hint bonuses are only added in
    /// GetTotalScore.
    /// </summary>
    public int CurrentScore { get; private set; }

    /// <summary>
    /// Includes the base multiplier value
    /// </summary>
    private int _currentScoreMultiplier { get { return _baseMultiplier + _multiplierAchieved; } }
    public bool PauseScreenActive { get; set; }
    public int CurrentTime { get; private set; }
    public ETaskType TaskType { get; set; }

    [System.NonSerialized] public MinigameSceneModel CurrentModel;
    private SceneManagement.SceneModel _pauseModel;

    [HeaderAttribute("UI Elements")]
    [SerializeField]
    private RectTransform _timer;
    [SerializeField]
    private MultiplierSectionHandler[] _multiplierBars;
    [SerializeField]
    private Text _score;
    [SerializeField]
    private Transform _topBanner;
    [SerializeField]
    private GameObject _rightActionPrefab;
    [SerializeField]
    private GameObject _wrongActionPrefab;

    [HeaderAttribute("Global Parameters")]
    public float _multiplierDepletionTime = 5f;

    // Private
    private Camera _hudCamera;
    private GraphicRaycaster _raycaster;
    /// <summary>
    /// Number of filled multiplier bars, kept between 0 and 5 by Increase/DecreaseMultiplier and
    /// reset to 0 by KillMultiplier; the effective multiplier is this plus _baseMultiplier.
    /// </summary>
    private int _multiplierAchieved = 0;
    private int _baseMultiplier;
    /// <summary>
    /// -1 means not read yet; InitHUD sets it back so that each game reads the value for its own
    /// TaskType or archive mode on the first right action.
    /// </summary>
    private int _scorePerAction = -1;
    private Text _timerLabel;
    private Tween _timerAlert;
    public int CurrentHints;
    private int _baseHints;
    /// <summary>
    /// Nesting depth of PauseHUD calls; the bar animations resume only when ResumeHUD brings it
    /// back to zero.
    /// </summary>
    private int _isPausedCounter = 0;
    private EventSounds _scoreFeedbackPrefab;

    // Score details for upload to datastore
    private int _mistakesMade = 0;

    #endregion

    #region Init
    private void Start()
    {
        _hudCamera = GetComponentInChildren<Camera>();
        _raycaster = GetComponent<GraphicRaycaster>();
        _timerLabel = _timer.GetComponentInChildren<Text>();
        _scoreFeedbackPrefab = this._rightActionPrefab.GetComponent<EventSounds>();

        // InitHUD must run after the lookups above because UpdateTimer writes to _timerLabel.
        InitHUD();
    }

    /// <summary>
    /// Inits the models and variables.
    /// </summary>
    public void InitHUD()
    {
        // Per-game state is cleared here, but the score per action stays unread until the first
        // right action, by which time TaskType and CurrentModel are set.
        CurrentScore = 0;
        _multiplierAchieved = 0;
        _baseMultiplier = PlayerProfile.Instance.Modifiers.ScoreMultiplier;
        CurrentTime = 0;
        _mistakesMade = 0;
        _scorePerAction = -1;
        CurrentHints = PlayerProfile.Instance.Modifiers.HintsGranted;


        UpdateTimer(0, false);
        UpdateScoreLabel();

        for (int i = 0; i < _multiplierBars.Length; i++)
        {
            // Each bar shows the multiplier it stands for: with a base of 1, bar 0 shows 2, bar 1
            // shows 3, and so on.
            _multiplierBars[i].Init(_baseMultiplier + i + 1);
        }

        // After a reset the HUD stays hidden until ActivateHUD is called.
        DisableHUD();
    }

    public void AddBaseHints()
    {
        // Archive games add the archive hint count and skip the task tables.
        if (isArchiveGame())
        {
            CurrentHints += GlobalConfigManager.Instance.Archive.BaseHints;
            return;
        }

        if (GlobalConfigManager.Instance.Task.BaseHints == null || GlobalConfigManager.Instance.Task.FTUEHints == null)
        {
            return;
        }

        // Players past the prologue conclusion step get the regular per-task hints, and earlier
        // players get the FTUE amount; both are added on top of the count InitHUD set.
        if (FTUEManager.Instance.FtueStep > Constants.FTUE_PrologueCaseConclusionStep)
        {
            CurrentHints += GlobalConfigManager.Instance.Task.BaseHints[TaskType];
        }
        else
        {
            CurrentHints += GlobalConfigManager.Instance.Task.FTUEHints[TaskType];
        }
    }

    public void ActivateHUD()
    {
        gameObject.SetActive(true);

        foreach (var item in _multiplierBars)
        {
            item.ActivateAnimation();
        }
    }

    public void DisableHUD()
    {
        foreach (var item in _multiplierBars)
        {
            item.KillAnimation();
        }

        gameObject.SetActive(false);
    }
    #endregion

    #region Timer
    public void UpdateTimer(int timeInSeconds, bool aboutToTimeOut)
    {
        CurrentTime = timeInSeconds;

        // Minutes and seconds with two digits each, e.g. 125 gives 02:05; minutes are not wrapped,
        // so 3600 gives 60:00.
        _timerLabel.text = string.Format("{0:d2}:{1:d2}", timeInSeconds / 60, timeInSeconds % 60);

        // The pulsing scale tween (to 1.2 and back in 0.7 s steps, looping without end) is created
        // once; the null check keeps later calls from stacking more tweens.
        if (aboutToTimeOut && _timerAlert == null)
        {
            _timerAlert = this._timer.DOScale(1.2f, 0.7f)
                .SetLoops(-1, LoopType.Yoyo);
        }
    }

    public string GetFormattedCurrentTime()
    {
        return string.Format("{0:d2}:{1:d2}", CurrentTime / 60, CurrentTime % 60);
    }
    #endregion

    #region Score
    public string GetFormattedScore()
    {
        // Grouped digits with at least one digit, so 0 shows as 0 and 1234567 as 1,234,567 (the
        // separator follows the culture).
        return CurrentScore.ToString("#,#0");
    }
    #endregion

    #region Multiplier
    public void DecreaseMultiplier()
    {
        // Drops one filled bar. From 3, the bar at index 2 is emptied and index 1 becomes active;
        // from 1, only index 0 is emptied; at 0 nothing changes.
        int multDecreased = Mathf.Max(0, _multiplierAchieved - 1);

        int newFillIndex = (multDecreased - 1);
        int oldFillIndex = (_multiplierAchieved - 1);
        if (oldFillIndex >= 0)
        {
            _multiplierBars[oldFillIndex].SetState(EMultiplierState.eEmpty);
        }

        if (newFillIndex >= 0)
        {
            _multiplierBars[newFillIndex].SetState(EMultiplierState.eActive);
        }

        _multiplierAchieved = multDecreased;

        return;
    }

    private int IncreaseMultiplier()
    {
        // Capped at 5. At the cap the top bar is set idle and then active again, so it stays the
        // active bar.
        int multIncreased = Mathf.Min(5, _multiplierAchieved + 1);

        int newFillIndex = (multIncreased - 1);
        int oldFillIndex = (_multiplierAchieved - 1);
        if (oldFillIndex >= 0)
        {
            _multiplierBars[oldFillIndex].SetState(EMultiplierState.eIdle);
        }
        _multiplierBars[newFillIndex].SetState(EMultiplierState.eActive);

        _multiplierAchieved = multIncreased;
        // While the HUD is paused, the pause is applied again to every bar so the bars changed
        // above end up paused too; force leaves the counter unchanged.
        if (_isPausedCounter > 0)
        {
            PauseHUD(force: true);
        }

        return multIncreased; // The effective multiplier
    }

    private void KillMultiplier()
    {
        // A mistake clears the whole streak, leaving only the base multiplier.
        _multiplierAchieved = 0;

        foreach (MultiplierSectionHandler item in _multiplierBars)
        {
            item.SetState(EMultiplierState.eEmpty);
        }
    }
    #endregion

    #region Score
    private void UpdateScoreLabel()
    {
        _score.text = CurrentScore.ToString("#,#0");
    }

    private void AddScore(int add)
    {
        CurrentScore += add;
        UpdateScoreLabel();
    }
    #endregion

    #region Pause / Resume
    public void PauseHUD(bool force = false)
    {
        // Only the first pause, or a forced one, pauses the animations; forced calls don't raise
        // the counter, so they need no matching ResumeHUD.
        if (_isPausedCounter == 0 || force)
        {
            foreach (MultiplierSectionHandler item in _multiplierBars)
            {
                item.PauseAnimation();
            }
        }

        if (!force)
        {
            _isPausedCounter++;
        }
    }

    public void ResumeHUD()
    {
        // The counter is clamped at zero because a negative value would keep the next PauseHUD
        // from pausing the animations.
        _isPausedCounter--;

        if (_isPausedCounter <= 0)
        {
            _isPausedCounter = 0;

            foreach (MultiplierSectionHandler item in _multiplierBars)
            {
                item.ResumeAnimation();
            }
        }
    }
    #endregion

    #region Callbacks
    /// <summary>
    /// Shows the default pause screen and calls the registered listener (normally MGController)
    /// </summary>
    public void PauseGame()
    {
        // Ignored while the pause screen is already up, the timer is stopped, the minigame has
        // ended, a loading screen is showing, or the task is the tutorial.
        if (PauseScreenActive ||
            MGController.Instance.isTimerStopped() ||
            MGController.Instance.isMinigameFinished() ||
            ScreenFadeController.Instance.IsLoadingScreenActive() ||
            TaskType == ETaskType.eTutorial)
        {
            return;
        }

        // The game pauses before the pause scene opens; setting PauseScreenActive here keeps
        // repeated taps from opening a second screen.
        MGController.Instance.RequestPauseGame();

        PauseScreenActive = true;

        // UI
        var model = new BaseWindowSceneModel();
        model.sceneIndex = SceneManagement.SceneIndexEnum.PauseScreen;
        // The model is kept so that ForcePauseScreenClose can close this exact scene.
        _pauseModel = model;
        SceneManagement.SceneTransitionManager.Instance.AddScene(model.sceneIndex, model, onTopOfCurrent: true);
    }

    public void ForcePauseScreenClose()
    {
        if (_pauseModel != null)
        {
            SceneManagement.SceneTransitionManager.Instance.CloseAdditiveSceneBySceneModel(_pauseModel);
        }
    }

    /// <summary>
    /// Called by the pause window when it is shown; it marks the screen active and notifies the
    /// PauseListener subscribers.
    /// </summary>
    public void CallPauseGame()
    {
        PauseScreenActive = true;

        if (PauseListener != null)
        {
            PauseListener();
        }
    }

    /// <summary>
    /// Should be called from UI
    /// </summary>
    public void CallResumeGame()
    {
        if (ResumeListener != null)
        {
            ResumeListener();
        }

        // Clearing the model makes a later ForcePauseScreenClose do nothing once the screen has
        // been dismissed.
        _pauseModel = null;
        PauseScreenActive = false;
    }

    public void OnRightAction(Vector2 pos, float delay = 0f, bool playSfx = true)
    {
        StopCoroutine("DelayedScoreDisplay");
        StartCoroutine(DelayedScoreDisplay(pos, delay, playSfx));
    }

    IEnumerator DelayedScoreDisplay(Vector2 pos, float delay, bool playSfx)
    {
        if (_scorePerAction == -1)
        {
            initScorePerAction();
        }

        yield return new WaitForSeconds(delay);

        // The score uses the multiplier before this action's increase. With a base of 1, no filled
        // bars and 100 per action, the action earns 100, and the popup then shows x2.
        int scoreEarnt = (_scorePerAction * _currentScoreMultiplier);

        scoreEarnt = ApplyRetryPenalization(scoreEarnt);

        IncreaseMultiplier();

        // The flag is set on the prefab's component before instantiating, so the copy created
        // below carries it.
        _scoreFeedbackPrefab.disableSounds = !playSfx;

        ScoreFeedbackHandler feedback = InstanceFX(_rightActionPrefab, pos).GetComponent<ScoreFeedbackHandler>();
        feedback.FillInfo(scoreEarnt, _currentScoreMultiplier);
        AddScore(scoreEarnt);
    }

    private void initScorePerAction()
    {
        if (isArchiveGame())
        {
            _scorePerAction = GlobalConfigManager.Instance.Archive.ScorePerAction;
        }
        else
        {
            _scorePerAction = GlobalConfigManager.Instance.Minigame.GetActionScore(TaskType);
        }
    }

    bool isArchiveGame() { return CurrentModel.IsArchive; }

    public int ApplyRetryPenalization(int valueToApplyMult)
    {
        // The penalty applies only to replays whose CurrentStepIndex is negative; e.g. a
        // multiplier of 0.5 turns 150 into 75, rounded to the nearest integer.
        if (CurrentModel != null && CurrentModel.CurrentStepIndex < 0 && CurrentModel.IsReplay)
        {
            float num = valueToApplyMult * GlobalConfigManager.Instance.Task.RetryPenalizationMultiplier;
            return Mathf.RoundToInt(num);
        }

        return valueToApplyMult;
    }

    public void OnWrongAction(Vector2 pos)
    {
        // A pointer event at the tap position is raycast against this HUD's canvas to find the UI
        // under it.
        PointerEventData fakeTouch = new PointerEventData(null) { position = pos };
        List<RaycastResult> results = new List<RaycastResult>();
        _raycaster.Raycast(fakeTouch, results);

        // Taps on the top banner are not mistakes: no effect is shown, the multiplier is kept and
        // no mistake is counted.
        if (results.Any(r => r.gameObject.transform.IsChildOf(_topBanner))) {
            return;
        }
        
        InstanceFX(_wrongActionPrefab, pos);
        KillMultiplier();

        _mistakesMade++;
    }

    [Obsolete]
    public void OnWrongAction()
    {
        KillMultiplier();

        _mistakesMade++;
    }

    private GameObject InstanceFX(GameObject prefab, Vector2 pos)
    {
        // Each effect is parented to the HUD and placed at the screen point converted through the
        // HUD camera; the scale is reset because SetParent keeps the world scale.
        RectTransform instance = Instantiate(prefab).GetComponent<RectTransform>();
        instance.SetParent(transform);
        instance.position = _hudCamera.ScreenToWorldPoint(pos);
        instance.localScale = Vector3.one;

        return instance.gameObject;
    }

    public void OnGameFinished()
    {
        // The HUD is hidden, the completion time is reported to analytics, and archive games add
        // the elapsed seconds as achievement progress.
        DisableHUD();

        //NOTE: used only for HC fail case
        AnalyticsManager.Instance.TaskCompletedEvent(TaskType, CurrentTime);

        if (isArchiveGame())
        {
            AchievementsManager.Instance.AddProgress(EAchievements.Ach_FastAndSmart, CurrentTime);
        }
    }
    #endregion

    #region Rewards
    /// <summary>
    /// Gets the time to score. Using a natural log function to get a fine TTS part.
    /// </summary>
    /// <returns>The time to score.</returns>
    public int GetTimeBonusScore()
    {
        double xaxis = GlobalConfigManager.Instance.Minigame.TimeToScoreBaseScore;
        double maxTime = GlobalConfigManager.Instance.Minigame.TimeToScoreMaxSeconds;

        float time = Mathf.Max(1f, CurrentTime);

        // This equals base × ln(maxTime / time). With a base of 1000 and a 300 s limit, finishing
        // in 30 s gives 1000 × ln 10 ≈ 2302 after truncation. Time is floored at 1 s so the log
        // stays finite, and times past the limit go negative and are clamped to 0.
        int score = (int)(xaxis * (Mathf.Log((float)maxTime) - Mathf.Log(time)));

        return Mathf.Max(0, score);
    }

    /// <summary>
    /// Gets the hints bonus score.
    /// </summary>
    /// <returns>The hints bonus score.</returns>
    public int GetHintsBonusScore()
    {
        // Each unused hint is worth a fixed score from the task config.
        return CurrentHints * GlobalConfigManager.Instance.Task.ScorePerHint;
    }

    public int GetTotalScore()
    {
        // The replay penalty is applied to each bonus separately; CurrentScore is not scaled again
        // because each action's score was penalized when it was earned.
        int retryPenalization = ApplyRetryPenalization(GetTimeBonusScore());
        int hintPenalization = ApplyRetryPenalization(GetHintsBonusScore());

        return CurrentScore + retryPenalization + hintPenalization;
    }
    #endregion
}
