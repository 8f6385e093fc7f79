/*
 * Runs the player identification scene: an optional intro text fade, an intro narrative, then a
 * form for name, gender and age whose OK button is enabled only for valid input. Submitting saves
 * the data to the player profile and sends analytics. It then steps the FTUE and plays a
 * confirmation animation. After five seconds it starts the main story narrative, which steps the
 * FTUE again. Toggles are matched to profile values by their UniqueID strings, and the same IDs
 * are parsed back to integers on submit.
 */
using NarrativesSystem;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using SceneManagement;
using AnalyticsSystem;
using DG.Tweening;

public class PlayerIdentificationSceneModel : SceneModel
{
    public PlayerIdentificationSceneModel()
    {
    }
}

public class PlayerIdentificationSceneController : SceneController
{
    const int c_minNameLength = 3;

    [SerializeField]
    GameObject _identificationContainer;
    [SerializeField]
    InputField _nameLabel;
    [SerializeField]
    ExtensionsToggleGroup _genders;
    [SerializeField]
    ExtensionsToggleGroup _ageRanges;
    [SerializeField]
    Button _okButton;
    [SerializeField]
    GameObject _confirmationAnim;
    [SerializeField]
    Text _confirmationAnimName;
    [SerializeField]
    Animator _minCharactersAnimator;

    [Header("Fade In Text")]
    [SerializeField]
    private bool _useFadeInText = false;

    [Tooltip("The amount of seconds the fade in will last.")]
    [SerializeField]
    private float _textFadeInTime = 2.0f;

    [Tooltip("The amount of time to keep the text at maximum alpha before starting fadeout.")]
    [SerializeField]
    private float _textFullVisibleTime = 2.0f;

    [Tooltip("The amount of seconds the fade out will last.")]
    [SerializeField]
    private float _textFadeOutTime = 2.0f;

    [Tooltip("The amount of time to wait after fadeout before continuing with the scene.")]
    [SerializeField]
    private float _textWaitTimeAfterFadeOut = 2.0f;

    [SerializeField]
    private GameObject _introContainer;

    [SerializeField]
    private Image _backgroundImg;

    [SerializeField]
    private CanvasGroup _textContainer;

    [Header("Narrative After Fade")]
    [SerializeField]
    private string _narrativeID;

    PlayerIdentificationSceneModel _playerIdentificationModel;

    /// <summary>
    /// Set once on submit. It keeps the OK button disabled and blocks repeat clicks.
    /// </summary>
    bool _submitted = false;

    void Awake()
    {
        // Every part starts hidden, and InitSequence decides which part appears first.
        _identificationContainer.SetActive(false);
        _introContainer.SetActive(false);
        _textContainer.alpha = 0.0f;
    }

    public override IEnumerator InitSequence(SceneModel model)
    {
        // Only the first call initializes, so a repeated init does not restart the intro.
        if (_isInitialized == false)
        {
            _sceneModel = model;
            _playerIdentificationModel = _sceneModel as PlayerIdentificationSceneModel;
            AnalyticsManager.Instance.MainScreenLoadedEvent();

            if (_useFadeInText == true)
            {
                // Started rather than awaited, so InitSequence ends at once while the fade runs.
                StartCoroutine(ExecuteFadeIntroText());
            }
            else
            {
                StartIntroNarrative();
            }

            _isInitialized = true;
        }

        yield break;
    }

    IEnumerator ExecuteFadeIntroText()
    {
        _introContainer.SetActive(true);

        _textContainer.DOKill();
        _textContainer.DOFade(1.0f, _textFadeInTime);
        
        // With the defaults, the text is fully visible at 2 s, fades out from 4 s to 6 s, and the
        // narrative starts at 8 s.
        yield return new WaitForSeconds(_textFadeInTime + _textFullVisibleTime);

        _textContainer.DOFade(0.0f, _textFadeOutTime);

        yield return new WaitForSeconds(_textFadeOutTime + _textWaitTimeAfterFadeOut);

        OnFadeIntroTextReady();
    }

    void OnFadeIntroTextReady()
    {
        // Lets input pass through the background once the intro text is done.
        _backgroundImg.raycastTarget = false;
        StartIntroNarrative();
    }

    void StartIntroNarrative()
    {
        NarrativeConfig startNarrativeConfig = NarrativesManager.Instance.GetNarrativeConfig(_narrativeID, this).Clone();
        startNarrativeConfig.OnComplete += OnIntroNarrativeEnd;
        NarrativesManager.Instance.StartNarrative(startNarrativeConfig);
    }

    IEnumerator OnIntroNarrativeEnd()
    {
        _introContainer.SetActive(false);
        EnableIdentification();
        yield return null;
    }

    void EnableIdentification()
    {
        _identificationContainer.SetActive(true);

        // Preselects the toggles whose UniqueID equals the profile's stored gender and age,
        // written as strings.
        ToggleByID(_genders, Singleton<PlayerProfile>.Instance.PlayerGender.ToString());
        ToggleByID(_ageRanges, Singleton<PlayerProfile>.Instance.PlayerAge.ToString());
    }

    void ToggleByID (ExtensionsToggleGroup toggleGroup, string activeID)
    {
        var toggles = toggleGroup.GetComponentsInChildren<ExtensionsToggle>();
        foreach (ExtensionsToggle toggle in toggles)
        {
            // Selects only the first match, and no match leaves the group unchanged.
            if (toggle.UniqueID.Equals(activeID))
            {
                toggle.Select();
                break;
            }
        }
    }

    public override void OnBackTransition()
    {

    }

    public override void Update()
    {
        base.Update();

        // Checked every frame so the button follows edits to the name and changes to the toggles.
        _okButton.interactable = !_submitted && canPressButton();
    }

    bool canPressButton()
    {
        if (_nameLabel.text.Length < c_minNameLength) return false;
        if (string.IsNullOrEmpty(_nameLabel.text)) return false;
        if (ageValue() < 0) return false;
        if (genderValue() < 0) return false;
        return true;
    }

    int genderValue()
    {
        if (_genders.SelectedToggle != null)
        {
            // UniqueID must hold an integer, since int.Parse throws otherwise. No selection yields
            // -1, which canPressButton rejects.
            return int.Parse(_genders.SelectedToggle.UniqueID);
        }

        return -1;
    }

    int ageValue()
    {
        if (_ageRanges.SelectedToggle != null)
        {
            return int.Parse(_ageRanges.SelectedToggle.UniqueID);
        }

        return -1;
    }

    public void OnButtonClick()
    {
        if (_submitted) return;
        if (_nameLabel.text.Length < 3) return;
        _submitted = true;

        int gender = genderValue();
        int age = ageValue();

        Singleton<PlayerProfile>.Instance.SetPlayerInfo(_nameLabel.text, gender, age);
        Singleton<AnalyticsManager>.Instance.PlayerNameSelectedEvent(_nameLabel.text, gender, age);
        Singleton<AnalyticsManager>.Instance.FTUEFunnelEvent(EFTUEFunnelStep.eStep15);

        StartCoroutine(CloseScene());
    }

    IEnumerator CloseScene()
    {
        // The step advances here and again in ShowMainStoryNarrative(true), so one submission
        // moves it forward twice.
        Singleton<FTUEManager>.Instance.StepFtue();

        _confirmationAnimName.text = _nameLabel.text;
        _confirmationAnim.SetActive(true);

        // The confirmation animation with the entered name stays up for five seconds before the
        // story narrative starts.
        yield return new WaitForSeconds(5.0f);

        Singleton<FTUEManager>.Instance.ShowMainStoryNarrative(true);
    }

    public void OnUpdateName(string text)
    {
        // Fires the alert trigger while the entered name is shorter than the minimum, otherwise
        // the off trigger.
        if(text.Length < c_minNameLength)
        {
            _minCharactersAnimator.SetTrigger("alert");
        }
        else
        {
            _minCharactersAnimator.SetTrigger("off");
        }
    }
}
