/*
 * Drives a standalone status bar that shows currencies, reputation level and safety rank, and
 * tweens its text and fill changes. Init sets the base values and clears the gained fills and
 * sliders. It should run first, because the currency tweens start from the stored bases. The
 * currency updates tween a number toward the new value and write formatted text at each step,
 * while the rank and level updates set their text directly. AnimateSafetyBar chains one or two
 * fill tweens in a sequence and adds the second only on a rank up.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class SimulatedStatusBar : MonoBehaviour
{
    [SerializeField] private Image _currentReputation;
    [SerializeField] private Image _gainedReputation;
    [SerializeField] private Slider _gainedReputationSlider;
    [SerializeField] private Slider _gainedSafetySlider;
    [SerializeField] private Image _currentSafety;
    [SerializeField] private Image _gainedSafety;
    [SerializeField] private Text _currentSC;
    [SerializeField] private Text _currentHC;
    [SerializeField] private Text _repLevelText;
    [SerializeField] private Text _safetyRank;
    [SerializeField] private float _generalAnimationTime = .75f;

    private int _baseSC;
    private int _baseHC;
    private int _baseLevel;
    private int _baseRank;

    public void Init (int currentRepLevel, int currentSafetyRank, int playerSC, int playerHC, float baseReputation, float baseSafety)
    {
        _currentReputation.fillAmount = baseReputation;
        // At the last rank before prestige the bar is drawn full, whatever baseSafety says.
        _currentSafety.fillAmount = (currentSafetyRank == Singleton<GlobalConfigManager>.Instance.Player.RankToPrestige - 1)? 1 : baseSafety;
        _baseSC = playerSC;
        _baseHC = playerHC;

        _currentSC.text = _baseSC.ToString("n0");
        _currentHC.text = _baseHC.ToString("n0");

        _gainedReputation.fillAmount = 0;
        _gainedSafety.fillAmount = 0;

        _gainedReputationSlider.value = 0;
        _gainedSafetySlider.value = 0;

        _baseLevel = currentRepLevel;
        _baseRank = currentSafetyRank;
        // Levels and ranks are zero-based inside and shown one-based, so level 0 displays as 1.
        _repLevelText.text = (_baseLevel + 1).ToString();
        _safetyRank.text = (_baseRank + 1).ToString();
    }

    public void UpdateSoftCurrency(int newValue)
    {
        // The tween always starts from _baseSC as set in Init, not from the text currently shown.
        Tween animCurrency = DOTween.To(
            () => { return _baseSC; },
            x => { _currentSC.text = x.ToString("n0"); },
            newValue,
            _generalAnimationTime);
    }

    public void UpdateHardCurrency(int newValue)
    {
        Tween animHC = DOTween.To(
            () => { return _baseHC; },
            x => { _currentHC.text = x.ToString("n0"); },
            newValue,
            _generalAnimationTime);
    }

    public void UpdateRank(int newValue)
    {
        _baseRank = newValue;
        _safetyRank.text = (newValue + 1).ToString();
    }

    public void UpdateLevel(int newValue)
    {
        _baseLevel = newValue;
        _repLevelText.text = (newValue + 1).ToString();
    }

    public void AnimateSafetyBar(int[] previousState, int[] newState)
    {
        // Index 0 is Rank, 1 is the min for that rank, 2 is max for that rank, 3 is particular value
        Sequence animationSequence = DOTween.Sequence();

        // First step fills the gained bar inside the previous rank's range, capped at that rank's
        // max. For example, with range 100–200, going from 150 to 300 fills from 0.5 to 1.
        animationSequence.Append(DOTween.To(
            () => { return previousState[3]; },
            x => { _gainedSafety.fillAmount = Mathf.InverseLerp(previousState[1], previousState[2], x); },
            Mathf.Min(previousState[2], newState[3]),
            _generalAnimationTime
        ));

        // Index 0 holds the rank, so a larger new rank means a second step is needed.
        if (previousState[0] < newState[0])
        {
            // Rank up, filling the next rank
            UpdateRank(newState[0]);
            _currentSafety.fillAmount = 0;
            // UpdateRank and the reset of the current fill happen at once, before the sequence
            // plays. This step then fills from the new rank's min up to its value, capped at its
            // max.
            animationSequence.Append(DOTween.To(
                () => { return newState[1]; },
                x => { _gainedSafety.fillAmount = Mathf.InverseLerp(newState[1], newState[2], x); },
                Mathf.Min(newState[3], newState[2]),
                _generalAnimationTime
            ));
        }

        animationSequence.Play();
    }
}
