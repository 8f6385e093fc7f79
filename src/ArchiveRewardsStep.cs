/*
 * Plays the archive rewards: the archive tally's score becomes reputation, the reputation bar
 * fills level by level, then the gacha point bar fills, ending on a gacha button or the buttons
 * animation. PlayStep takes a separate path when the tally was skipped, and on that path every
 * tween has zero duration. ReputationSliderFill calls itself once per level crossed, carrying the
 * gain so far. While a level-up scene is open, PlayStep waits and CanSkipRightNow returns false.
 */
using System;
using System.Collections;
using ArchiveSystem;
using DG.Tweening;
using LeaderboardSystem;
using SceneManagement;
using static ParticleVFX.VFX;
using UnityEngine;
using UnityEngine.UI;

public class ArchiveRewardsStep : MonoBehaviour, ITallyStep
{
    #region Inspector
    [SerializeField]
    [Tooltip("If this variable is true, then when this step is shown the skip will be removed from the screen")]
    private bool _removeSkipOnShow = false;
    #region Score
    [Header("Score")]
    [SerializeField] private Text _scoreLabel;
    [SerializeField] private RectTransform _scorePivot;
    #endregion

    #region Reputation
    [Header("Reputation Bar")]
    [SerializeField] private Text _reputationLabel;
    [SerializeField] private Slider _reputationSlider;
    [SerializeField] private Image _reputationStartingFill;
    [Tooltip("Pivot for the transfer score particle")]
    [SerializeField] private RectTransform _reputationPivot;
    [SerializeField] private Text _legendaryBonus;
    /// <summary>
    /// Parent object of the legendary bonus label, found in Awake; PlayStep activates it only when
    /// the reputation multiplier is above 1.
    /// </summary>
    GameObject _legendaryParent;
    [SerializeField] private Text _reputationGhost;
    #endregion

    #region Gacha
    [Header("Gacha Bar")]
    [SerializeField] private GameObject _gachaObj;
    [SerializeField] private Slider _gachaSlider;
    [SerializeField] private Image _gachaBaseStartingFill;
    [SerializeField] private RectTransform _gachaPivot;
    [SerializeField] private RectTransform _gachaEndPivot;
    [SerializeField] private Text _gachaPointText;
    [SerializeField] private Button _showGachaButton;
    #endregion

    #region Audio
    [Header("Audio Config")]
    [SerializeField] private string _barSFXName;
    #endregion

    #region Next Step
    [Header("Next Step")]
    [SerializeField] private GameObject _leaderBoardStep;
    #endregion

    /// <summary>
    /// Final pitch for the audio config
    /// Normalized from 0 to 1
    /// </summary>
    [SerializeField] float _finalPitch = 1.5f;
    #endregion

    #region MonoBehaviour
    void Awake ()
    {
        _legendaryParent = _legendaryBonus.transform.parent.gameObject;
    }
    #endregion

    #region Private Methods
    Animator _animator;
    TaskTallyHandler taskTally;
    #endregion

    #region Public Methods
    #region Support Variables
    /// <summary>
    /// Set before a level-up scene is opened and cleared by that scene's OnClose; PlayStep waits on
    /// it and CanSkipRightNow reads it.
    /// </summary>
    bool _showingLevelUpScreen = false; 
    bool _nextStep = false;
    #endregion

    public IEnumerator PlayStep()
    {
        _animator = GetComponent<Animator>();
        // The archive tally supplies the score and the reputation and gacha values from before
        // this session, while ArchiveManager supplies the current gacha progress and target.
        taskTally = TallyManager.Instance.GetTallyAs<TaskTallyHandler>(TallyManager.TallyType.Archive);

        int score = taskTally.TotalScore;
        int gachaFromValue = taskTally.PrevGachaPoint;
        int gachaToValue = ArchiveManager.Instance.GetCurrentMGProgress();
        int gachaCapValue = ArchiveManager.Instance.GetCurrentMGTarget();

        _gachaPointText.text = $"{gachaFromValue}/{gachaCapValue}";
        // Both the slider and the fixed starting fill begin at the old ratio, e.g. 3 of 10 points
        // gives 0.3, so the tween shows only the new points.
        _gachaSlider.value = (float)gachaFromValue / gachaCapValue;
        _gachaBaseStartingFill.fillAmount = (float)gachaFromValue / gachaCapValue;

        // Reputation gain is score times the config factor, then times the player's multiplier;
        // for example score 200, factor 0.5 and multiplier 1.25 give a base of 100 and a final
        // gain of 125.
        double baseRepValue = score * GlobalConfigManager.Instance.Archive.ScoreToReputationFactor;
        double reputationFinalValue = baseRepValue * PlayerProfile.Instance.Modifiers.ReputationMultiplier;
        _reputationGhost.text = ((int)reputationFinalValue).ToString();
        double repFrom = taskTally.PrevRep;
        double repTo = Math.Truncate(repFrom + reputationFinalValue);

        int currentRepLevel = taskTally.PrevRepLvl;
        // topLimit is the reputation at which the next level begins; reaching it means at least
        // one level-up.
        double topLimit = BalanceFunctionDefinitions.ReputationFunction(currentRepLevel + 1);
        float startingValue = BalanceFunctionDefinitions.NormalizedReputation(currentRepLevel, repFrom);

        _reputationSlider.value = startingValue;
        _reputationStartingFill.fillAmount = startingValue;

        ShowStep();
        _scoreLabel.text = score.ToString();
        _reputationLabel.text = "+0";

        //Avoid showing animation when skipped        
        if (!taskTally.Skipped)
        {
            yield return new WaitForSeconds(1.5f);
            ParticleVFX.VFXManager.Instance.ExecuteUIParticleSystem(VFXId.GenericScoreTransfer, _scorePivot, _reputationPivot, 1f);

            // Only the base gain is filled here, from the saved level with no carried delta, so
            // the bonus can follow as a second fill.
            yield return ReputationSliderFill(repFrom, repFrom + baseRepValue, currentRepLevel, 0);
            //Show legendary bonus
            bool showBonus = PlayerProfile.Instance.Modifiers.ReputationMultiplier > 1.0f;
            if (showBonus)
            {
                yield return new WaitForSeconds(0.5f);
                _legendaryParent.SetActive(true);
                // The bonus text is the multiplier above 1 as a percentage, e.g. 1.25 gives
                // "+25%".
                _legendaryBonus.text = $"+{PlayerProfile.Instance.Modifiers.ReputationMultiplier - 1f:#0%}";

                // The bonus fill has to start at the level the base fill ended on, so this counts
                // the level thresholds the base gain crossed; if it crossed two, the level rises
                // by two.
                int bonusRepLevel = currentRepLevel;
                while (repFrom + baseRepValue >= BalanceFunctionDefinitions.ReputationFunction(bonusRepLevel + 1))
                {
                    bonusRepLevel++;
                }
                // Passing baseRepValue as the delta makes the label continue from the base gain
                // instead of restarting at +0.
                yield return ReputationSliderFill(repFrom + baseRepValue, repFrom + reputationFinalValue, bonusRepLevel, baseRepValue);
            }
            // The level-up scene opens at most once here, even when several levels were crossed,
            // and the coroutine waits frame by frame until its OnClose clears the flag.
            if (repFrom + reputationFinalValue >= topLimit)
            {
                _showingLevelUpScreen = true;
                LevelUpSceneModel model = new LevelUpSceneModel
                {
                    sceneIndex = SceneIndexEnum.ReputationLevelUp,
                    openGacha = false,
                    OnClose = () => { _showingLevelUpScreen = false; }
                };
                SceneTransitionManager.Instance.AddScene(SceneIndexEnum.ReputationLevelUp, model, shouldAnimateIn: false, shouldTransitionInstantly: false, onTopOfCurrent: true);

                while (_showingLevelUpScreen)
                {
                    yield return null;
                }
            }
            // The gacha bar is animated only when the saved gacha points were below the target;
            // otherwise the gacha object is hidden and the buttons are shown straight away.
            if(gachaFromValue < gachaCapValue)
            {
                bool showGacha = PlayerProfile.Instance.Wallet.GachasAvailableAmount() > 0 && FTUEManager.Instance.FtueStep > Constants.FTUE_GrantedGacha;
                _animator.SetTrigger("ShowGacha");
                _gachaObj.SetActive(true);
                yield return new WaitForSeconds(taskTally.Skipped ? 0 : 1.5f);
                yield return FillGachaSlider(gachaFromValue, gachaToValue, gachaCapValue);
                if (_removeSkipOnShow)
                {
                    TallyManager.Instance.RemoveSkipListeners();
                }

                if (showGacha)
                {
                    _showGachaButton.gameObject.SetActive(true);
                }
                else
                {
                    _animator.SetTrigger("ShowButtons");
                }
            }
            else
            {
                if (_removeSkipOnShow)
                {
                    TallyManager.Instance.RemoveSkipListeners();
                }
                _gachaObj.SetActive(false);
                _animator.SetTrigger("ShowButtons");
            }

            yield return new WaitForSeconds(1.5f);
        }
        else
        {
            // The skipped path fills the whole gain at once, and shows the level-up scene after
            // the gacha bar rather than before it.
            yield return ReputationSliderFill(repFrom, repTo, currentRepLevel, 0);
            bool showBonus = PlayerProfile.Instance.Modifiers.ReputationMultiplier > 1.0f;
            if (showBonus)
            {
                _legendaryParent.SetActive(true);
                _legendaryBonus.text = $"+{PlayerProfile.Instance.Modifiers.ReputationMultiplier - 1f:#0%}";
                yield return ReputationSliderFill(repFrom + baseRepValue, repFrom + reputationFinalValue, currentRepLevel, baseRepValue);
            }
           

            if (gachaFromValue >= gachaCapValue)
            {
                _gachaObj.SetActive(false);
            }
            else
            {
                _gachaObj.SetActive(true);
                _animator.SetTrigger("ShowGacha");
                yield return FillGachaSlider(gachaFromValue, gachaToValue, gachaCapValue);
            }

            if(repTo >= topLimit)
            {
                _showingLevelUpScreen = true;
                LevelUpSceneModel model = new LevelUpSceneModel
                {
                    sceneIndex = SceneIndexEnum.ReputationLevelUp,
                    openGacha = false,
                    OnClose = () => { _showingLevelUpScreen = false; }
                };
                SceneTransitionManager.Instance.AddScene(SceneIndexEnum.ReputationLevelUp, model, shouldAnimateIn: false, shouldTransitionInstantly: false, onTopOfCurrent: true);

                while (_showingLevelUpScreen)
                {
                    yield return null;
                }
                yield return new WaitForSeconds(0.5f);
            }

            if (PlayerProfile.Instance.Wallet.GachasAvailableAmount() > 0 && FTUEManager.Instance.FtueStep > Constants.FTUE_GrantedGacha)
            {                
                _gachaObj.SetActive(true);
                _showGachaButton.gameObject.SetActive(true);
            }
            else
            {
                _animator.SetTrigger("ShowButtons");
            }
        }
    }

    /// <summary>
    /// Tweens the gacha count toward toValue, stopping at cap, with the bar sound on each update;
    /// afterwards it writes the end text and slider value directly, so they are set even for a
    /// zero-length tween.
    /// </summary>
    IEnumerator FillGachaSlider(float fromValue, float toValue, float cap, int delta = 0)
    {
        // Duration scales with the share of the gain that fits under the cap, up to 3 seconds; for
        // example from 2 to 12 with a cap of 10 gives 8/10 × 3 = 2.4 seconds. Equal from and to
        // values take no time.
        float gachaRange = toValue - fromValue + delta;
        float realTime = gachaRange != 0 ? ((Mathf.Min(toValue, cap) - fromValue) / gachaRange) * 3f : 0f;
        Tween t = DOTween.To(() => fromValue, x =>
        {
            float progress = x / (float)cap;                             //PROGRESS VARIABLE
            _gachaPointText.text = $"{(int)x+delta}/{cap}";
            _gachaSlider.value = progress;

            // Pitch goes from 1 at an empty bar to _finalPitch at a full one, e.g. 1.25 at half
            // full with a final pitch of 1.5.
            Singleton<MAAudioManager>.Instance.PlaySound(_barSFXName, Mathf.Lerp(1, _finalPitch, progress));
        },
        Mathf.Min(toValue, cap),
            taskTally.Skipped ? 0 :
            realTime

        ); ;

        yield return t.WaitForCompletion();
        float topValue = Mathf.Min(toValue, cap);
        _gachaPointText.text = $"{(int)topValue + delta}/{cap}";
        _gachaSlider.value = topValue / (float)cap;
        if (toValue >= cap && !taskTally.Skipped)
        {
            ParticleVFX.VFXManager.Instance.ExecuteUIParticleSystem(VFXId.GenericScoreReward, _gachaEndPivot, _gachaEndPivot, 1f);
        }
    }

    /// <summary>
    /// Animates the reputation gain within one level, and calls itself for each further level the
    /// gain crosses.
    /// </summary>
    IEnumerator ReputationSliderFill(double fromValue, double toValue, int currentLevel, double deltaReputation)
    {
        //Tween is over for the current reputation bar
        double topLimit = BalanceFunctionDefinitions.ReputationFunction(currentLevel + 1);
        double repRange = toValue - fromValue + deltaReputation;
        // Each level's share of the 3 seconds matches its share of the whole gain; from 40 to 160
        // with a threshold at 100, this call takes (100 − 40) / 120 × 3 = 1.5 s and the next call,
        // with delta 60, takes the other 1.5 s.
        float realTime = repRange != 0 ? (float)((Math.Min(toValue, topLimit) - fromValue) / repRange) * 3f : 0f;

        float from = BalanceFunctionDefinitions.NormalizedReputation(currentLevel, fromValue);
        float toNoClamp = BalanceFunctionDefinitions.NormalizedReputation(currentLevel, toValue);
        // The tween moves a 0 to 1 value within the current level, so it is clamped at 1; anything
        // above carries to the next call.
        float to = Mathf.Min(1f, toNoClamp);

        double oldValue = fromValue;
        Tween t = DOTween.To(() => from, x =>
        {
            double adaptedValue = BalanceFunctionDefinitions.LerpReputation(currentLevel, x);
            if (oldValue - adaptedValue <= Mathf.Epsilon)
            {
                Singleton<MAAudioManager>.Instance.PlaySound(_barSFXName, Mathf.Lerp(1, _finalPitch, x));
            }
            oldValue = adaptedValue;
            _reputationSlider.value = x;
            // The label shows the gain so far: the amount added in this level plus the delta
            // carried from earlier fills.
            _reputationLabel.text = string.Format("+{0:0}", (adaptedValue-fromValue+deltaReputation));
        },
        to, 
        taskTally.Skipped ? 0 : 
        realTime
        ); ;

        yield return t.WaitForCompletion();
        _reputationSlider.value = to;
        double topValue = BalanceFunctionDefinitions.LerpReputation(currentLevel, to);
        _reputationLabel.text = string.Format("+{0:0}", (topValue-fromValue+deltaReputation));
        // On crossing the threshold the fake status bar shows the new level, the starting fill is
        // emptied and the fill restarts at the threshold; from 40 with threshold 100 the next call
        // carries a delta of 60, so the label goes on from +60.
        if (toValue >= topLimit)
        {
            //On level up
            taskTally._fakeStatusBar.UpdateLevel(currentLevel + 1);
            _reputationStartingFill.fillAmount = 0;
            yield return ReputationSliderFill(topLimit, toValue, currentLevel + 1, deltaReputation + (topLimit - fromValue));//We add the delta to the repValue to continue with the animation in the next level correctly
        }
    }

    public void StopStep()
    {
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
    /// Opens the gacha window on top of the tally and hides the gacha button; when that window
    /// closes, this step is hidden and the leaderboard object is activated.
    /// </summary>
    public void ShowGachaOpening()
    {
        GachaWindowSceneModel model = new GachaWindowSceneModel()
        {
            sceneIndex = SceneIndexEnum.GachaScreen
        };
        model.onClose += () =>
        {
            HideStep();
            _leaderBoardStep.SetActive(true);
        };
        SceneTransitionManager.Instance.AddScene(SceneIndexEnum.GachaScreen, model, shouldAnimateIn: false, shouldTransitionInstantly: false, onTopOfCurrent: true);
        _showGachaButton.gameObject.SetActive(false);
    }

    public bool CanSkipRightNow()
    {
        // Skipping is refused while the level-up scene is open.
        return !_showingLevelUpScreen;
    }
    #endregion
}
