/*
 * Plays the reputation part of an assignment tally. It counts a label up to the multiplied
 * reputation gain, then fills the main slider one level at a time, shows the multiplier bonus, and
 * opens a level-up scene when the gain reaches the next level's limit. PlayStep drives the whole
 * sequence as a coroutine, and LoopSlider recurses once for each level boundary it crosses. When
 * the tally is skipped, every tween runs with zero duration.
 */
using System.Collections;
using DG.Tweening;
using SceneManagement;
using UnityEngine;
using UnityEngine.UI;

public class ReputationStep : MonoBehaviour, ITallyStep
{
    [SerializeField] private Text                  _reputationLabel;
    [SerializeField] private Slider                _reputationMainSlider;
    [SerializeField] private Image                 _baseReputationFill;
    [SerializeField] private Text                  _legendaryBonus;
    /// <summary>
    /// Found in Awake as the parent of _legendaryBonus, and switched on only when the reputation
    /// multiplier is above 1.
    /// </summary>
    private                  GameObject            _legendaryParent;
    [SerializeField] private Button                _showGachaButton;

    [Header("Audio Config")]
    [SerializeField] private string                    _eventName;
    /// <summary>
    /// Set when the level-up scene opens and cleared by that scene's OnClose. PlayStep polls it,
    /// and CanSkipRightNow returns its negation.
    /// </summary>
    private                  bool                      _showingLevelUpScreen;
    private                  SimplifiedTallyHandler    tallyHandler;
    [SerializeField] private float                     _animDuration           = 4f;
    [SerializeField] private float                     _basePitch              = 1f;
    [SerializeField] private float                     _finalPitch             = 1.5f;

    [Header("Ghost values")]
    [SerializeField] private Text                      _reputationGhost;

    private void Awake()
    {
        _legendaryParent = _legendaryBonus.transform.parent.gameObject;
    }

    public IEnumerator PlayStep()
    {
        tallyHandler = Singleton<TallyManager>.Instance.GetTallyAs<SimplifiedTallyHandler>(TallyManager.TallyType.Assignment);

        ShowStep();

        int    reputationValue           = tallyHandler.ReputationScore;
        // The shown gain is the score scaled by the profile multiplier; for example, 40 × 1.5 =
        // 60.
        double reputationFinalValue      = reputationValue * Singleton<PlayerProfile>.Instance.Modifiers.ReputationMultiplier;
        double repFrom                   = tallyHandler.PrevRep;
        double repTo                     = repFrom + reputationValue;

        _reputationGhost.text = reputationFinalValue.ToString();

        double topLimit      = BalanceFunctionDefinitions.ReputationFunction(tallyHandler.PrevRepLvl + 1);
        // The base image keeps the bar's position from before this tally, and LoopSlider clears it
        // when a level is crossed.
        float startingValue  = BalanceFunctionDefinitions.NormalizedReputation(tallyHandler.PrevRepLvl, repFrom);
        _baseReputationFill.fillAmount = startingValue;

        int    currentRepLevel           = tallyHandler.PrevRepLvl;

        double oldValue = 0;
        // Counts from 0 to the final gain. The setter plays the tick sound, pitched from
        // _basePitch toward _finalPitch by the share of the gain reached, on each update where the
        // truncated value has not fallen below the previous one.
        var t = DOTween.To(() => 0, x =>
        {
            double floored = System.Math.Truncate(x);
            if (oldValue - floored < Mathf.Epsilon)
                Singleton<MAAudioManager>.Instance.PlaySound(_eventName, Mathf.Lerp(_basePitch, _finalPitch, (float)(x / reputationFinalValue)));
            oldValue = floored;

            _reputationLabel.text = $"+{x:0}";
        }, reputationFinalValue, tallyHandler.Skipped ? 0f : _animDuration);

        yield return t.WaitForCompletion();

        // The slider fill starts only after the count-up ends. deltaReputation starts at 0 because
        // no level has been used up yet.
        yield return LoopSlider(repFrom, repFrom + reputationFinalValue, currentRepLevel, 0);

        bool showBonus = Singleton<PlayerProfile>.Instance.Modifiers.ReputationMultiplier > 1;
        if (showBonus)
        {
            yield return new WaitForSeconds(tallyHandler.Skipped ? 0f : 0.5f);

            _legendaryParent.SetActive(true);
            // Shows the extra share as a percentage, so a multiplier of 1.25 prints +25%.
            _legendaryBonus.text = $"+{Singleton<PlayerProfile>.Instance.Modifiers.ReputationMultiplier - 1f:#0%}";
        }

        if (repTo >= topLimit)
        {
            _showingLevelUpScreen = true;

            yield return new WaitForSeconds(0.5f);

            LevelUpSceneModel model = new LevelUpSceneModel()
            {
                sceneIndex = SceneIndexEnum.ReputationLevelUp,
                openGacha  = false,
                OnClose    = () => _showingLevelUpScreen = false
            };
            Singleton<SceneTransitionManager>.Instance.AddScene(SceneIndexEnum.ReputationLevelUp, model);

            // Holds the coroutine, and with it the tally flow, until the level-up scene closes.
            while (_showingLevelUpScreen)
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Animates one level, then recurses while toValue reaches that level's limit. realTime gives
    /// each level its share of the whole span, and deltaReputation holds what earlier levels used,
    /// so the parts add up to _animDuration. From 50 to 250 with a limit of 100, the first call
    /// takes (100-50)/200×4 = 1s. The next call runs from 100 with a delta of 50 and takes
    /// 150/200×4 = 3s.
    /// </summary>
    private IEnumerator LoopSlider(double fromValue, double toValue, int currentLevel, double deltaReputation)
    {
        double topLimit = BalanceFunctionDefinitions.ReputationFunction(currentLevel + 1);

        float realTime = (float)((System.Math.Min(toValue, topLimit) - fromValue) / (toValue - fromValue + deltaReputation)) * _animDuration;

        float from = BalanceFunctionDefinitions.NormalizedReputation(currentLevel, fromValue);
        float toNoClamp = BalanceFunctionDefinitions.NormalizedReputation(currentLevel, toValue);
        // Clamped to a full bar; the recursive call handles the overflow.
        float to = Mathf.Min(1, toNoClamp);

        // This ensures the reputation slider advances in harmony with reputation points gained
        double oldValue = fromValue;
        var t = DOTween.To(()=>from, x=>
        {
            double adjusted = BalanceFunctionDefinitions.LerpReputation(currentLevel, x);
            if (oldValue - adjusted <= Mathf.Epsilon)
                Singleton<MAAudioManager>.Instance.PlaySound(_eventName, Mathf.Lerp(_basePitch, _finalPitch, x));
            oldValue = adjusted;

            _reputationMainSlider.value = x;

        }, to, tallyHandler.Skipped ? 0f : realTime);

        yield return t.WaitForCompletion();
        // Sets the exact end value, which also covers a zero-duration tween.
        _reputationMainSlider.value = to;
        
        if (toValue >= topLimit)
        {
            // On a crossing, the status bar shows the new level and the base fill empties. The
            // next call starts at the old limit.
            tallyHandler._fakeStatusBar.UpdateLevel(currentLevel + 1);
            _baseReputationFill.fillAmount = 0;
            yield return LoopSlider(topLimit, toValue, currentLevel + 1, deltaReputation + (topLimit - fromValue));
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

    public bool CanSkipRightNow()
    {
        return !_showingLevelUpScreen;
    }

}
