/*
 * Drives the reveal minigame's singleton HUD. It is hidden on awake, then shown and bound to an
 * MGReveal in Init, which also fills the counters and initializes the HintPresenter. Counters read
 * live values from MGReveal, which calls the Update methods after clue reveals and photo releases.
 * Reaching all good clues shows a one-time feedback and highlights the camera button.
 * OnToolChanged then keeps that highlight only while Photo is not selected.
 */
using UnityEngine;
using UnityEngine.UI;

public class RevealHUDManager : Singleton<RevealHUDManager>
{
    [Header("UI Elements")]
    [SerializeField]
    private GameObject _containerFalseLeads;
    [SerializeField]
    private Text _currentClues;
    [SerializeField]
    private Text _currentFalseLeads;
    [SerializeField]
    private GameObject _allCluesCollectedFeedback;
    [SerializeField]
    private GameObject _allFalseLeadsCollectedFeedback;
    [SerializeField]
    private GameObject _cameraBtnHighlight;
    [SerializeField]
    private Image _mainToolIcon;
    [SerializeField]
    private Sprite[] _mainToolIcons;

    [SerializeField]
    private GameObject _container;

    private MGReveal _coreMinigame;
    private HintPresenter _hintPresenter;
    private bool _isInitialized;

    protected override void onAwake()
    {
        _container.SetActive(false);
    }

    public void Init(MGReveal minigame)
    {
        _container.SetActive(true);
        _coreMinigame = minigame;

        // A level with zero false leads hides the whole false-lead counter.
        if (_coreMinigame.MaxFalseLeadsAmount == 0)
        {
            _containerFalseLeads.SetActive(false);
        }

        UpdateGoodCounters();
        UpdateFalseCounters();

        //Set the hint presenter
        _hintPresenter = GetComponentInChildren<HintPresenter>(true);
        _hintPresenter.Initialize(_coreMinigame);

        _isInitialized = true;
    }

    public void SetMainToolIcon(MGReveal.RevealMainTool tool)
    {
        // The enum value is the array index, with Brush at 0 and Sponge at 1, so the array needs
        // both sprites. This can run from MGReveal.InjectRCG before Init.
        _mainToolIcon.sprite = _mainToolIcons[(int)tool];
    }

    public void OnToolChanged(MGReveal.RevealTool toolSelected)
    {
        // This guards calls that arrive before Init has bound _coreMinigame.
        if (!_isInitialized)
        {
            return;
        }
        if (_coreMinigame.HasFoundAllClues())
        {
            var shouldHighlightCameraButton = toolSelected != MGReveal.RevealTool.Photo;
            _cameraBtnHighlight.SetActive(shouldHighlightCameraButton);
        }
    }

    public void UpdateGoodCounters()
    {
        // The counter reads "revealed/max", for example "2/5".
        _currentClues.text = _coreMinigame.RevealedCluessAmount + "/" + _coreMinigame.MaxGoodCluesAmount;

        if (_coreMinigame.HasFoundAllClues())
        {
            // The latch makes the all-clues feedback and camera highlight fire once. Later
            // OnToolChanged calls may hide the highlight, and this will not turn it back on.
            if (!_justRevealedClues)
            {
                _allCluesCollectedFeedback.SetActive(true);
                _cameraBtnHighlight.SetActive(true);
                _justRevealedClues = true;
            }
        }
    }

    public void UpdateFalseCounters()
    {
        _currentFalseLeads.text = _coreMinigame.RevealedFalseLeadsAmount + "/" + _coreMinigame.MaxFalseLeadsAmount;

        if (_coreMinigame.HasFoundAllFalseLeads())
        {
            // Unlike the good-clue branch, this has no latch and reactivates the feedback on every
            // update once all false leads are found.
            _allFalseLeadsCollectedFeedback.SetActive(true);
        }
    }

    private bool _justRevealedClues;
}
