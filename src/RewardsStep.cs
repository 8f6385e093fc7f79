/*
 * Plays the tally for a task: reputation, then the gacha bar, then the final buttons. The
 * reputation gain comes from the task score, the score-to-reputation factor and the profile
 * multiplier. On the animated path, a particle carries the score into a label count-up, the bonus
 * label appears, and the slider fills level by level. Any level-up scene is then waited on before
 * the bar gains its one gacha point. On the skip path, the same state is reached with
 * zero-duration tweens in a different order. At the end, either the gacha button or the regular
 * buttons appear, depending on the wallet and the FTUE step.
 */
using System.Collections;
using DG.Tweening;
using ParticleVFX;
using SceneManagement;
using UnityEngine;
using UnityEngine.UI;

public class RewardsStep : MonoBehaviour, ITallyStep
{
    [SerializeField][Tooltip("If this variable is true, then when this step is shown the skip will be removed from the screen")]
                             private bool       _removeSkipOnShow;

    [Header("Score")] 
    [SerializeField]         private Text       _scoreLabel;
    [SerializeField]         private RectTransform    _scorePivot;
    
    [Header("Reputation Bar")]
    [SerializeField]         private Text       _reputationLabel;
    [SerializeField]         private Slider     _reputationSlider;
    [SerializeField]         private Image      _reputationStartingFill;
    [SerializeField][Tooltip("Pivot for the transfer score particle")]         
                             private RectTransform    _reputationPivot;
    [SerializeField]         private Text       _legendaryBonus;
    private                  GameObject    _legendaryParent;
    [SerializeField]         private Text       _reputationGhost;

    [Header("Gacha Bar")]
    [SerializeField]         private Slider     _gachaSlider;
    [SerializeField]         private Image      _gachaBaseStartingFill;
    [SerializeField]         private RectTransform    _gachaPivot;
    [SerializeField]         private RectTransform    _gachaEndPivot;

    [Header("Audio Config")]
    [SerializeField]         private string     _barSFXName;
    [SerializeField]         private float      _finalPitch      = 1.5f;
    [SerializeField]         private float      _animDuration    = 1.5f;
    
    [SerializeField]         private Text       _gachaPointText;
    [SerializeField]         private  Button    _showGachaButton;

    private                  Animator           _animator;
    private                  TaskTallyHandler   taskTally;
    /// <summary>
    /// Raised while the level-up scene is open and cleared by its OnClose. CanSkipRightNow returns
    /// false while it is raised.
    /// </summary>
    private                  bool _showingLevelUpScreen;
    private                  bool _nextStep;

    private void Awake()
    {
        _legendaryParent = _legendaryBonus.transform.parent.gameObject;
    }

    public IEnumerator PlayStep()
    {
        // The handler is looked up for whichever tally type TallyManager currently reports.
        taskTally     = Singleton<TallyManager>.Instance.GetTallyAs<TaskTallyHandler>(Singleton<TallyManager>.Instance.GetCurrentType);
        _animator = GetComponent<Animator>();

        int    score                     = taskTally.TotalScore;

        int    gachaFromValue            = taskTally.PrevGachaPoint;
        // Each run of this step adds exactly one gacha point.
        int    gachaToValue              = gachaFromValue + 1;
        int    gachaCapValue             = Singleton<PlayerProfile>.Instance.Wallet.TargetGachaPoints;


        _gachaPointText.text = $"{gachaFromValue}/{gachaCapValue}";

        // The slider and its base fill both start at the previous share of the cap; for example, 2
        // of 5 gives 0.4.
        _gachaSlider.value             = gachaFromValue / (float)gachaCapValue;
        _gachaBaseStartingFill.fillAmount = gachaFromValue / (float)gachaCapValue;

        // With a score of 200, a factor of 0.1 and a multiplier of 1.5, the base gain is 20 and
        // the final gain is 30.
        double       baseRepValue              = (score * Singleton<GlobalConfigManager>.Instance.PartnerCase.ScoreToReputationFactor);
        double       reputationFinalValue      = baseRepValue * Singleton<PlayerProfile>.Instance.Modifiers.ReputationMultiplier;
        double       repFrom                   = taskTally.PrevRep;
        // This truncated total is used by the skip path and its level-up check. The animated path
        // compares the untruncated sum instead.
        double       repTo                     = System.Math.Truncate(repFrom + reputationFinalValue);


        _reputationGhost.text = ((int)reputationFinalValue).ToString();

        int    currentRepLevel           = taskTally.PrevRepLvl;

        // The limit of the next level, taken from the level held before this tally.
        double topLimit                  = BalanceFunctionDefinitions.ReputationFunction(currentRepLevel + 1);
        float startingValue              = BalanceFunctionDefinitions.NormalizedReputation(currentRepLevel, repFrom);
        _reputationSlider.value          = startingValue;
        _reputationStartingFill.fillAmount = startingValue;

        ShowStep();

        _scoreLabel.text = $"{score}";
        _reputationLabel.text = $"+0";

        // Don't do this if we skip the step
        if (!taskTally.Skipped)
        {
            yield return new WaitForSeconds(taskTally.Skipped ? 0f : 1.5f);
            // A particle travels from the score pivot to the reputation pivot while the label
            // counts up.
            Singleton<VFXManager>.Instance.ExecuteUIParticleSystem(VFX.VFXId.GenericScoreTransfer, _scorePivot, _reputationPivot);

            int oldValue = 0;
            // Counts the label up in whole numbers. The sound plays only when the integer changes,
            // pitched by the share of the final gain reached.
            var tween = DOTween.To(() => 0, x =>
            {
                _reputationLabel.text = $"+{x}";
                if (oldValue != x)
                    Singleton<MAAudioManager>.Instance.PlaySound(_barSFXName, Mathf.Lerp(1f, _finalPitch, (float)(x / reputationFinalValue)));
                oldValue = x;
            }, (int)reputationFinalValue, taskTally.Skipped ? 0f : _animDuration);

            yield return tween.WaitForCompletion();
            yield return new WaitForSeconds(taskTally.Skipped ? 0f : 0.25f);

            bool showBonus = Singleton<PlayerProfile>.Instance.Modifiers.ReputationMultiplier > 1;
            if (showBonus)
            {
                yield return new WaitForSeconds(taskTally.Skipped ? 0f : 0.25f);

                _legendaryParent.SetActive(true);
                _legendaryBonus.text = $"+{Singleton<PlayerProfile>.Instance.Modifiers.ReputationMultiplier - 1f:#0%}";
            }

            // The slider fill starts after the bonus label has appeared, with no span yet used up.
            yield return ReputationSliderFill(repFrom, repFrom + reputationFinalValue, currentRepLevel, 0);
            if ((repFrom + reputationFinalValue) >= topLimit)
            {
                _showingLevelUpScreen = true;
                LevelUpSceneModel model = new LevelUpSceneModel()
                {
                    sceneIndex = SceneIndexEnum.ReputationLevelUp,
                    openGacha  = false,
                    OnClose    = () => _showingLevelUpScreen = false
                };
                Singleton<SceneTransitionManager>.Instance.AddScene(SceneIndexEnum.ReputationLevelUp, model);

                // Waits for the level-up scene to close before the ShowGacha trigger fires.
                while (_showingLevelUpScreen)
                {
                    yield return null;
                }
            }

            _animator.SetTrigger("ShowGacha");

            yield return new WaitForSeconds(taskTally.Skipped ? 0f : 1.5f);

            // Adds the single gacha point after the ShowGacha trigger and a pause.
            yield return LoopGachaSlider(gachaFromValue, gachaToValue, gachaCapValue);

            if (_removeSkipOnShow)
                Singleton<TallyManager>.Instance.RemoveSkipListeners();


            // The gacha button replaces the regular buttons only when at least one gacha is
            // available and the FTUE has passed the granted-gacha step.
            if (Singleton<PlayerProfile>.Instance.Wallet.GachasAvailableAmount() > 0 && Singleton<FTUEManager>.Instance.FtueStep > Constants.FTUE_GrantedGacha)
                _showGachaButton.gameObject.SetActive(true);
            else
                _animator.SetTrigger("ShowButtons");

            yield return new WaitForSeconds(taskTally.Skipped ? 0f : 1.5f);
        }
        else
        {
            // Fills straight to the truncated total with zero-duration tweens.
            yield return ReputationSliderFill(repFrom, repTo, currentRepLevel, 0);
            bool showBonus = Singleton<PlayerProfile>.Instance.Modifiers.ReputationMultiplier > 1;
            if (showBonus)
            {
                _legendaryParent.SetActive(true);
                _legendaryBonus.text = $"+{Singleton<PlayerProfile>.Instance.Modifiers.ReputationMultiplier - 1f:#0%}";
                // The second fill covers only the multiplier's extra share, with the base share
                // passed in as delta so the label ends at the full gain. For example, with repFrom
                // 40, base 20 and final 30, the span runs from 60 to 70 with a delta of 20, and
                // the label shows 70-60+20 = 30 when no level is crossed.
                yield return ReputationSliderFill((int) (repFrom + baseRepValue), (int) (repFrom + reputationFinalValue), currentRepLevel, (int)baseRepValue);
            }

            // On this path the gacha bar fills before the ShowGacha trigger and before any
            // level-up scene.
            yield return LoopGachaSlider(gachaFromValue, gachaToValue, gachaCapValue);
            _animator.SetTrigger("ShowGacha");
            
            if (repTo >= topLimit)
            {
                _showingLevelUpScreen = true;
                LevelUpSceneModel model = new LevelUpSceneModel()
                {
                    sceneIndex = SceneIndexEnum.ReputationLevelUp,
                    openGacha  = false,
                    OnClose    = () => _showingLevelUpScreen = false
                };
                Singleton<SceneTransitionManager>.Instance.AddScene(SceneIndexEnum.ReputationLevelUp, model);

                while (_showingLevelUpScreen)
                {
                    yield return null;
                }

                yield return new WaitForSeconds(taskTally.Skipped ? 0f : 0.5f);
            }
            
            if (Singleton<PlayerProfile>.Instance.Wallet.GachasAvailableAmount() > 0 && Singleton<FTUEManager>.Instance.FtueStep > Constants.FTUE_GrantedGacha)
                _showGachaButton.gameObject.SetActive(true);
            else
                _animator.SetTrigger("ShowButtons");
        }
    }

    /// <summary>
    /// Tweens the gacha bar from fromValue toward toValue, stopping at cap. The label shows points
    /// over the wallet's TargetGachaPoints. The duration is the share of the span that fits under
    /// the cap times 1.5s, so the single-point call from PlayStep (2 to 3, cap 5) takes 1.5s and
    /// moves the text from 2/5 to 3/5.
    /// </summary>
    private IEnumerator LoopGachaSlider(float fromValue, float toValue, float cap, int delta = 0)
    {
        float realTime = ((Mathf.Min(toValue, cap) - fromValue) / (toValue - fromValue + delta)) * 1.5f;

        _gachaPointText.text = $"{fromValue + delta}/{Singleton<PlayerProfile>.Instance.Wallet.TargetGachaPoints}";

        var t = DOTween.To(()=>fromValue, x=>
        {
            float fill = x / cap;
            _gachaSlider.value = fill;

            // This sound plays on every tween update, pitched by the bar fill.
            Singleton<MAAudioManager>.Instance.PlaySound(_barSFXName, Mathf.Lerp(1f, _finalPitch, fill));
        }, Mathf.Min(toValue, cap), taskTally.Skipped ? 0f : realTime);

        yield return t.WaitForCompletion();
        float topValue = Mathf.Min(toValue, cap);
        _gachaPointText.text = $"{topValue + delta}/{Singleton<PlayerProfile>.Instance.Wallet.TargetGachaPoints}";
        _gachaSlider.value = topValue / cap;
        
        // Reaching the cap plays the reward particle at the end pivot, unless the tally is
        // skipped, and then pauses for 1s.
        if (toValue >= cap)
        {
            // Don't play the effects when we skip the step
            if (!taskTally.Skipped)
            {
                Singleton<VFXManager>.Instance.ExecuteUIParticleSystem(VFX.VFXId.GenericScoreReward, _gachaEndPivot, _gachaEndPivot);
            }

            yield return new WaitForSeconds(taskTally.Skipped ? 0 : 1f);
        }
    }

    /// <summary>
    /// Uses the same level-by-level recursion as the assignment slider, but with a fixed 3s budget
    /// shared out by the span each level covers. A zero span gives a zero duration instead of
    /// dividing by zero.
    /// </summary>
    private IEnumerator ReputationSliderFill(double fromValue, double toValue, int currentLevel, double deltaReputation)
    {
        double topLimit = BalanceFunctionDefinitions.ReputationFunction(currentLevel + 1);

        double repRange = toValue - fromValue + deltaReputation;
        float realTime = repRange != 0 ? (float)((System.Math.Min(toValue, topLimit) - fromValue) / repRange) * 3f : 0f;

        float from      = BalanceFunctionDefinitions.NormalizedReputation(currentLevel, fromValue);
        float toNoClamp = BalanceFunctionDefinitions.NormalizedReputation(currentLevel, toValue);
        float to        = Mathf.Min(1, toNoClamp);

        var slider = DOTween.To(()=> from, x=>
        {
            _reputationSlider.value = x;
        }, to, taskTally.Skipped ? 0f : realTime);

        yield return slider.WaitForCompletion();
        _reputationSlider.value = to;

        double topValue = BalanceFunctionDefinitions.LerpReputation(currentLevel, to);
        // The label shows the reputation reached in this level minus fromValue plus the span used
        // by earlier levels, so it keeps a running total across the recursive calls.
        _reputationLabel.text = $"+{topValue - fromValue + deltaReputation:0}";
        if (toValue >= topLimit)
        {
            // Crossing a limit moves the status bar to the new level and empties the base fill
            // before the next level fills from the old limit.
            taskTally._fakeStatusBar.UpdateLevel(currentLevel + 1);
            _reputationStartingFill.fillAmount = 0;
            yield return ReputationSliderFill(topLimit, toValue, currentLevel + 1, deltaReputation + (topLimit - fromValue));
        }
    }

    public void StopStep()
    {
        // Stops PlayStep and any nested fill that is still running.
        StopAllCoroutines();
    }

    public void ShowStep()
    {
        gameObject.SetActive(true);
    }

    public void HideStep()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Opens the gacha scene and hides the button right after the request. Closing the scene ends
    /// the whole tally through TallyManager.CloseTally.
    /// </summary>
    public void ShowGachaOpening()
    {
        GachaWindowSceneModel model = new GachaWindowSceneModel()
        {
            sceneIndex = SceneIndexEnum.GachaScreen
        };
        model.onClose += Singleton<TallyManager>.Instance.CloseTally;
        Singleton<SceneTransitionManager>.Instance.AddScene(SceneIndexEnum.GachaScreen, model);
        _showGachaButton.gameObject.SetActive(false);
    }

    public bool CanSkipRightNow()
    {
        return !_showingLevelUpScreen;
    }
}
