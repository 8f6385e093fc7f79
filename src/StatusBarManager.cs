/*
 * Singleton that keeps the main status bar in step with the player profile: currencies,
 * reputation, district safety rank, rank tier icon and global energy. On awake it reads the
 * profile once to set labels, sliders and trackers, and subscribes to energy updates,
 * unsubscribing on destroy. UpdateUI compares each tracker with the profile, starts an animation
 * coroutine only for values that changed, and then stores the new value. Update asks the profile
 * to recover energy once the time manager is initialised. The button handlers open the store or
 * the refill popup.
 */
using System;
using System.Collections;
using DG.Tweening;
using SceneManagement;
using UnityEngine;
using UnityEngine.UI;

public class StatusBarManager : Singleton<StatusBarManager>
{
    [Header("Labels")]
    [SerializeField] Text _softCText;
    [SerializeField] Text _hardCText;
    [SerializeField] Text _reputationText;
    [SerializeField] Text _safetyRankText;
    [SerializeField] Text _districtNameText;
    [SerializeField] Text _globalEnergyText;

    [Header("Buttons")]
    [SerializeField]
    private Button _softCurrencyButton;
    [SerializeField]
    private Button _hardCurrencyButton;
    [SerializeField]
    private Button _globalEnergyPlusButton;

    [Header("Progress Bars")]
    [SerializeField] private Slider _safetyRankSlider;
    [SerializeField] private Slider _reputationSlider;
    [SerializeField] private Slider _globalEnergySlider;

    [Header("VFX")] 
    public RectTransform EnergyAnchor;

    public Vector3 EnergyAnchorScreenProj
    {
        get
        {
            // The energy anchor is projected into screen space through the main canvas camera. Its
            // z is then overwritten with a fixed 100 for every result.
            Camera currentCamera = MainCanvas.worldCamera;
            Vector3 anchorScreenProj = RectTransformUtility.WorldToScreenPoint(currentCamera, EnergyAnchor.position);
            anchorScreenProj.z = 100;
            return anchorScreenProj;
        }
    }

    [Header("Icons")]
    [SerializeField] private Image _reputationRankIcon;
    [SerializeField] private Sprite[] _rankTierIcons;

    private Canvas _root;
    public Canvas MainCanvas
    {
        get
        {
            return _root;
        }
    }

    // Trackers
    private float _lastSoftC;
    private int _lastHardC;
    private int _lastSafetyPoints;
    private double _lastReputation;

    public float AnimationTime = 1;

    protected override void onAwake()
    {
        // _root must be found here before MainCanvas, Activate or Deactivate are used; true
        // includes inactive children.
        _root = GetComponentInChildren<Canvas>(true);

        // Everything below reads the profile. Without one, labels and trackers keep their defaults
        // and no energy event is subscribed.
        if (Singleton<PlayerProfile>.Instance != null)
        {
            _lastReputation = Singleton<PlayerProfile>.Instance.Reputation;
            var currentRepLevel = BalanceFunctionDefinitions.ReputationFunctionInverse(_lastReputation);
            _reputationSlider.value = BalanceFunctionDefinitions.NormalizedReputation(currentRepLevel, Singleton<PlayerProfile>.Instance.Reputation);
            _reputationText.text = (currentRepLevel + 1).ToString();

            var districtData = Singleton<PlayerProfile>.Instance.GetCurrentDistrictData();
            _lastSafetyPoints = districtData.SafetyPoints;

            // currentRepLevel is reused from here on to hold the safety rank, not a reputation
            // level.
            currentRepLevel = BalanceFunctionDefinitions.SafetyRankFunctionInverse(districtData.SafetyPoints);
            var oldThreshold = BalanceFunctionDefinitions.SafetyRankFunction(currentRepLevel);
            var newThreshold = BalanceFunctionDefinitions.SafetyRankFunction(currentRepLevel + 1);
            // The slider shows progress between this rank's threshold and the next. For example,
            // thresholds 100 and 200 with 150 points give 0.5. At max prestige the slider is
            // forced full.
            _safetyRankSlider.value = districtData.CheckMaxPrestige() ? 1 : Mathf.InverseLerp(oldThreshold, newThreshold, _lastSafetyPoints);
            _safetyRankText.text = (districtData.GetSafetyRankForUI() + 1).ToString();

            // At max prestige the icon comes from the tier before SafetyTier; otherwise SafetyTier
            // indexes it directly.
            if (!districtData.CheckMaxPrestige())
            {
                _reputationRankIcon.sprite = _rankTierIcons[districtData.SafetyTier];
            }
            else
            {
                _reputationRankIcon.sprite = _rankTierIcons[districtData.SafetyTier - 1];
            }

            _lastSoftC = Singleton<PlayerProfile>.Instance.SoftC;
            _softCText.text = _lastSoftC.ToString("n0");

            _lastHardC = Singleton<PlayerProfile>.Instance.HardC;
            _hardCText.text = _lastHardC.ToString("n0");

            // Current energy is passed as both the new and the previous value, so the first tween
            // starts and ends on the same number.
            UpdateGlobalEnergy(
                Singleton<PlayerProfile>.Instance.CurrentEnergy, 
                Singleton<PlayerProfile>.Instance.MaxEnergy,
                Singleton<PlayerProfile>.Instance.CurrentEnergy);

            // This subscription is removed in SingletonOnDestroy.
            Singleton<PlayerProfile>.Instance.OnPlayerEnergyUpdate += UpdateGlobalEnergy;
        }
    }

    public void UpdateGlobalEnergy(int currentValue, int maxValue, int previousValue)
    {
        // The plus button can be clicked only while energy is below max.
        _globalEnergyPlusButton.interactable = currentValue < maxValue;
        Sequence animationSequence = DOTween.Sequence();
        animationSequence.Append(DOTween.To(
            () => { return previousValue; },
            x => 
            {
                // InverseLerp maps energy onto 0..1 of max. For example, 5 of 10 gives 0.5 and the
                // text reads 5/10.
                _globalEnergySlider.value = Mathf.Clamp01(Mathf.InverseLerp(0, maxValue, x));
                _globalEnergyText.text = $"{x}/{maxValue}";
            },
            currentValue,
            AnimationTime));
        animationSequence.Play();
    }

    protected override void SingletonOnDestroy()
    {
        // The profile singleton may already be gone at teardown, hence the null check before
        // unsubscribing.
        if (Singleton<PlayerProfile>.Instance != null)
        {
            Singleton<PlayerProfile>.Instance.OnPlayerEnergyUpdate -= UpdateGlobalEnergy;
        }
        base.SingletonOnDestroy();
    }

    public void UpdateUI()
    {
        var districtData = Singleton<PlayerProfile>.Instance.GetCurrentDistrictData();
        // _lastSoftC is stored as a float and cast to int for the animation.
        if (_lastSoftC != Singleton<PlayerProfile>.Instance.SoftC)
        {
            // Each tracker is updated right after its coroutine starts, so a repeated UpdateUI
            // call does not replay the same change.
            StartCoroutine(AnimateCurrency(_softCText, (int)_lastSoftC, (int)Singleton<PlayerProfile>.Instance.SoftC));
            _lastSoftC = Singleton<PlayerProfile>.Instance.SoftC;
        }

        if (_lastHardC != Singleton<PlayerProfile>.Instance.HardC)
        {
            StartCoroutine(AnimateCurrency(_hardCText, _lastHardC, Singleton<PlayerProfile>.Instance.HardC));
            _lastHardC = Singleton<PlayerProfile>.Instance.HardC;
        }

        if(_lastReputation != Singleton<PlayerProfile>.Instance.Reputation)
        {
            // Reputation uses double values. The level, threshold and normalising functions let
            // AnimateSlider find the level that each value falls in.
            StartCoroutine(AnimateSlider<double>(
                _reputationSlider, _reputationText,
                _lastReputation, Singleton<PlayerProfile>.Instance.Reputation,
                BalanceFunctionDefinitions.ReputationFunction,
                BalanceFunctionDefinitions.ReputationFunctionInverse,
                BalanceFunctionDefinitions.NormalizedReputation));
            _lastReputation = Singleton<PlayerProfile>.Instance.Reputation;
        }

        if(_lastSafetyPoints != districtData.SafetyPoints)
        {
            // The max prestige flag stops a wrap past the top rank from showing as level 1 in
            // AnimateSlider.
            StartCoroutine(AnimateSlider<int>(
                _safetyRankSlider, _safetyRankText,
                _lastSafetyPoints, districtData.SafetyPoints,
                BalanceFunctionDefinitions.SafetyRankFunction,
                BalanceFunctionDefinitions.SafetyRankFunctionInverse,
                BalanceFunctionDefinitions.NormalizedSafetyRank,
                districtData.CheckMaxPrestige()));
            if (!districtData.CheckMaxPrestige())
            {
                _reputationRankIcon.sprite = _rankTierIcons[districtData.SafetyTier];
            }
            else
            {
                _reputationRankIcon.sprite = _rankTierIcons[districtData.SafetyTier-1];
            }
            _lastSafetyPoints = districtData.SafetyPoints;
        }
    }

    public void Activate()
    {
        _root.gameObject.SetActive(true);
        // UI is refreshed right after showing, so changes made while hidden animate in.
        UpdateUI();
    }

    public void Deactivate()
    {
        _root.gameObject.SetActive(false);
    }

    public void ActivateStoreButtons(bool activate)
    {
        _softCurrencyButton.gameObject.SetActive(activate);
        _hardCurrencyButton.gameObject.SetActive(activate);
    }

    public void ActivateEnergyPlusButtons(bool activate)
    {
        _globalEnergyPlusButton.gameObject.SetActive(activate);
    }

    public void OpenStore(string defaultTab)
    {
        FTUEBlocker ftueBlocker = GetComponent<FTUEBlocker>();
        // While the tutorial blocker refuses clicks, the block narrative is shown instead of the
        // store.
        if (ftueBlocker != null && !ftueBlocker.CanClick())
        {
            Singleton<FTUEManager>.Instance.ShowBlockNarrative();
            return;
        }

        // An empty or null tab name is stored as null.
        StoreSceneModel storeSceneModel = new StoreSceneModel()
        {
            defaultTab = string.IsNullOrEmpty(defaultTab) is false ? defaultTab : null
        };
        Singleton<SceneTransitionManager>.Instance.AddScene(SceneIndexEnum.StoreScreen, storeSceneModel);
    }

    public void RechargeEnergy()
    {
        Singleton<PlayerProfile>.Instance.BuyRefillPopup();
    }

    // Frame updates used to recover energy (for wake-ups to not mess too much with the plugins)
    void Update()
    {
        if (Singleton<TimeManagement.TimeManager>.Instance.IsInitialized())
        {
            Singleton<PlayerProfile>.Instance.RecoverEnergyByTime();
        }
    }

    delegate int FN(int value);

    /// <summary>
    /// Animates the slider through one level per pass and recurses for each level boundary crossed.
    /// InverseFn finds the level of fromValue, Fn gives the next level's start, and NormalizeFn
    /// maps a value into that level's 0..1 range.
    /// </summary>
    IEnumerator AnimateSlider<T>(
        Slider slider, Text label,
        T fromValue, T toValue,
        Func<int, T> Fn,
        Func<T,int> InverseFn,
        Func<int, T, float> NormalizeFn,
        bool isMaxPrestige = false)
    {
        int prevLevel = InverseFn(fromValue);
        T upperValue = Fn(prevLevel + 1);

        // For example, with a level range of 100–200, going from 150 to 350 gives from 0.5 and
        // toNoClamp 2.5, so this pass fills to 1.
        float from = NormalizeFn(prevLevel, fromValue);
        float toNoClamp = NormalizeFn(prevLevel, toValue);
        float to = Mathf.Min(1, toNoClamp);
        // A negative normalised target makes this pass fill to the top.
        if (to < 0)
        {
            to = 1;
        }

        Tween animationSeq = DOTween.To(
            () => { return from; },
            x =>{ slider.value = x; },
            to,
            AnimationTime);

        yield return animationSeq.WaitForCompletion();

        // Reaching the top shows the next one-based level, prevLevel + 2, followed by a
        // half-second pause.
        if (to == 1)
        {
            if (toNoClamp < 0 && !isMaxPrestige)
            {
                // A negative target outside max prestige shows level 1 and punches the rank icon.
                label.text = "1";
                _reputationRankIcon.transform.DOPunchScale(_reputationRankIcon.transform.lossyScale * 1.5f, .5f, 5, 1);
            }
            else
            {
                label.text = (prevLevel + 2).ToString();
            }

            yield return new WaitForSeconds(0.5f);
        }

        // Leftover progress runs again from the next level's start value. In the example above,
        // the next pass starts at 200 and keeps the target 350.
        if(toNoClamp > 1)
        {
            // Yielding the nested enumerator makes this coroutine wait until the inner pass is
            // done.
            yield return AnimateSlider<T>(
                slider, label,
                upperValue, toValue,
                Fn, InverseFn,
                NormalizeFn,
                isMaxPrestige);
        }
    }

    IEnumerator AnimateCurrency(Text label, int start, int final)
    {
        // Currency text counts over a fixed 1.5 seconds rather than AnimationTime.
        Tween animationSeq = DOTween.To(
            () => { return start; },
            x => { label.text = x.ToString("n0"); },
            final,
            1.5f);
        yield return animationSeq.WaitForCompletion();
    }
}
