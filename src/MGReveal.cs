/*
 * Runs a two-phase reveal minigame. With the Dust tool the player uncovers colour targets on an
 * image; once every good clue is revealed, the Photo tool unlocks to photograph them. Start may
 * first load textures named by the scene's config. It then builds DustMinigameLogic and
 * PhotoMinigameLogic and mirrors each dust target into a ScanElement. After that it initializes
 * helpers, the HUD and the tool buttons, and only then marks the game active. Input callbacks go
 * to the current tool's logic only while the game is active and the timer runs. Presses cancel the
 * idle helper timer and releases restart it. FinishMinigame is the photo logic's completion
 * callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ApplangaSDK.Unity;
using AssetBundles;
using InputSystem;
using SceneManagement;
using UnityEngine.UI;
using UnityEngine;

public class MGReveal : InputListener
{
	#region MINIGAME LINK

	private PhotoMinigameLogic _photoLogic;
    private DustMinigameLogic _dustLogic;
    /// <summary>
    /// Adds three texture paths, the colours treated as incorrect clues, the main tool icon choice
    /// and an optional scene index to the base minigame config.
    /// </summary>
    public class RCGRevealConfig : MinigameSceneModel.RCGMinigameConfig
    {
        [AssetPath(false, true)] public string OriginalImagePath;
        [AssetPath(false, true)] public string RevealImagePath;
        [AssetPath(false, true)] public string ColorImagePath;
        public List<Color> IncorrectCluesColors;
        public RevealMainTool MainToolType;
        public SceneIndexEnum SceneIndex = SceneIndexEnum.None;
        
        public override void RegisterAssetDownload()
        {
            var bundleList = new List<string>()
            {
               AssetBundleManager.GetAssetBundleForAssetName(OriginalImagePath),
               AssetBundleManager.GetAssetBundleForAssetName(RevealImagePath),
               AssetBundleManager.GetAssetBundleForAssetName(ColorImagePath)
            };
            // Distinct drops repeats, so when two or all three images live in one bundle that
            // bundle is registered once.
            var uniqueList = bundleList.Distinct();
            foreach (var bundle in uniqueList)
            {
                AssetBundleManager.RegisterAssetBundleDownload(bundle, false);
            }
        }

        public override IEnumerator LoadAssets()
        {
            var bundleList = new List<string>()
            {
                AssetBundleManager.GetAssetBundleForAssetName(OriginalImagePath),
                AssetBundleManager.GetAssetBundleForAssetName(RevealImagePath),
                AssetBundleManager.GetAssetBundleForAssetName(ColorImagePath)
            };
            var uniqueList = bundleList.Distinct();
            foreach (var bundle in uniqueList)
            {
                // Each distinct bundle's load operation is queued into the base class's
                // _assetBundleOperations before control passes to the base LoadAssets.
                _assetBundleOperations.Add(AssetBundleManager.LoadAllAssets<UnityEngine.Object>(bundle, false));
            }

            yield return base.LoadAssets();
        }

        public RCGRevealConfig(MinigameSceneModel.RCGMinigameConfig config) : base(config) { }
    }

    #endregion
    
    
    #region EDITOR-BOUND FIELDS

    [Header("General Presentation")]
    [SerializeField]
    private Image _coreImage;
    [SerializeField]
    private Texture2D _originalTexture;
    [SerializeField]
    private Texture2D _revealedImage;
    [SerializeField]
    private Texture2D _colorMaskTexture;
    
    [Header("Dust Minigame Presentation")]
    [SerializeField]
    private Canvas _gameCanvas;
    [SerializeField]
    [Tooltip("Actual center of the lens")]
    private CanvasGroup _dustLens;
    [SerializeField]
    private Image _dustProgress;
    [SerializeField]
    private ParticleSystem _dustParticles;

    [Header("Reveal Brush")]
    [SerializeField]
    private Texture2D _brushTexture;

    [Header("Minigame Buttons")]
    [SerializeField]
    private List<RevealHUDButton> _buttons = new List<RevealHUDButton>();

    [SerializeField]
    private List<Color> _badCluesColor = new List<Color>();

    [SerializeField]
    private int _maskDownScale = 4;

    [Header("Photo Minigame Presentation")]
    [SerializeField]
    private ScanFeedback _scanFeedbackPrefab;
    [SerializeField]
    private ClueFeedback _scanCluePrefab;
    [SerializeField]
    private PolaroidFeedback _polaroidPrefab;
    [SerializeField]
    private RectTransform _photoLocationsParent;
    [SerializeField]
    private RectTransform _polaroidsParent;
    [SerializeField]
    private RectTransform _clueFeedbackParent;
    #endregion
    
    #region ENUMERATIONS

    [System.Serializable]
    public enum RevealTool
    {
        Dust = 0,
        Photo = 1
    }

    [System.Serializable]
    public enum RevealMainTool
    {
        Brush,
        Sponge
    }
    #endregion
    
    #region CACHE FIELDS

    /// <summary>
    /// Fixed design resolution. It sizes _photoLocationsParent, is passed to DustMinigameLogic, and
    /// maps colour-mask coordinates to clue positions.
    /// </summary>
    private Vector2 _canvasResolution = new Vector2(1560f, 720f);
    
    private RevealTool _currentRevealTool;
    private List<ScanElement> _elementsToPhoto = new List<ScanElement>();
    private bool _isGameActive;
    
    #endregion

    #region PROPERTIES

    public Texture2D BrushTexture
    {
        get { return _brushTexture; }
    }

    public int MaskDownScale
    {
        get { return _maskDownScale; }
    }

    /// <summary>
    /// These counters read _dustLogic, which exists only after Start has built it, so they are
    /// valid only from then on.
    /// </summary>
    public int MaxGoodCluesAmount
    {
        get { return _dustLogic.MaxGoodClues; }
    }

    public int MaxFalseLeadsAmount
    {
        get { return _dustLogic.MaxFalseLeads; }
    }

    public int RevealedCluessAmount
    {
        get { return _dustLogic.CurrentGoodClues; }
    }

    public int RevealedFalseLeadsAmount
    {
        get { return _dustLogic.CurrentFalseLeads; }
    }

    public bool HasFoundAllClues()
    {
        // If MaxGoodClues is 0, this is true from the very start, which unlocks the photo flow at
        // once.
        return RevealedCluessAmount == MaxGoodCluesAmount;
    }

    public bool HasFoundAllFalseLeads()
    {
        return RevealedFalseLeadsAmount == MaxFalseLeadsAmount;
    }
    
    #endregion

    IEnumerator Start()
    {
        var minigameSceneController =
                Singleton<SceneTransitionManager>.Instance.CurrentSceneController as MinigameSceneController;
        // matchConfig is non-null only when the scene's config is actually an RCGRevealConfig.
        var matchConfig = minigameSceneController != null && minigameSceneController.MinigameModel != null
            ? minigameSceneController.MinigameModel.MinigameConfig as RCGRevealConfig
            : null;
        // A SceneIndex above None skips injection, so the textures and colours serialized on this
        // object are used.
        var hasSceneOverride = matchConfig != null && matchConfig.SceneIndex > SceneIndexEnum.None;
        
        if (minigameSceneController != null && minigameSceneController.MinigameModel != null &&
            minigameSceneController.MinigameModel.MinigameConfig != null && !hasSceneOverride)
        {
            yield return InjectRCG(minigameSceneController.MinigameModel.MinigameConfig);
        }
        else
        {
            // Without injection the coroutine waits five end-of-frame yields before building the
            // game logic.
            for (int i = 0; i < 5; i++)
            {
                yield return new WaitForEndOfFrame();
            }
        }

        _photoLocationsParent.sizeDelta = _canvasResolution;
        // The dust logic is built only after any injected textures and colours are in place;
        // OnClueRevealed is its reveal callback.
        _dustLogic = new DustMinigameLogic(_gameCanvas, _dustLens, _dustProgress, _coreImage, _originalTexture, _revealedImage, _brushTexture, _colorMaskTexture, _dustParticles, _badCluesColor, OnClueRevealed, _canvasResolution);
         // InstantiateElementsToPhoto appends to _elementsToPhoto and returns that same list, so
         // this assignment keeps the same instance.
         _elementsToPhoto = InstantiateElementsToPhoto(_dustLogic);
        
        Vector2 imageResolution = new Vector2(_coreImage.rectTransform.rect.width, _coreImage.rectTransform.rect.height);
        _photoLogic = new PhotoMinigameLogic(_gameCanvas.worldCamera, _gameCanvas, _polaroidPrefab, _polaroidsParent, _revealedImage, imageResolution, FinishMinigame);

        //Init helpers
        if (RevealHelperLogic.Instance != null)
        {
            RevealHelperLogic.Instance.InitializeHelper(this);
            // The FTUE case shortens the first helper wait to one second; otherwise the first
            // entry of the eReveal activation table is used.
            if (RevealHelperLogic.Instance.MustShowFtueHelper)
            {
                _timeToWaitToShowHelpers = 1f;
            }
            else
            {
                var _totalHelperTimes = Singleton<GlobalConfigManager>.Instance.Minigame.HelperActivationTimeTable[ETaskType.eReveal];
                _timeToWaitToShowHelpers = _totalHelperTimes[0];
            }
        }

        // The HUD is initialized before the buttons because selecting the Dust button below calls
        // ChangeMinigameTool. That calls RevealHUDManager.OnToolChanged, which does nothing until
        // the HUD is initialized.
        RevealHUDManager.Instance.Init(this);
        
        //Init buttons
        foreach(var button in _buttons)
        {
            // Photo starts locked until all good clues are revealed. Dust starts selected, and
            // selecting it fires ChangeMinigameTool(Dust) immediately through the button's
            // callback.
            var startLocked = button.buttonType == RevealTool.Photo ? true : false;
            var startSelected = button.buttonType == RevealTool.Dust ? true : false;
            button.Init(ChangeMinigameTool, false, startLocked, startSelected);
        }

        // Every input handler returns early until this flag is set, so touches during loading are
        // ignored.
        _isGameActive = true;
    }

    IEnumerator InjectRCG(MinigameSceneModel.RCGMinigameConfig config)
    {
        RCGRevealConfig revealConfig = config as RCGRevealConfig;
        var originalTextureAssetBundle = AssetBundleManager.LoadAssetAsync(
                revealConfig.OriginalImagePath,
                typeof(Texture2D),
                loadInmediately: true);
        var revealTextureAssetBundle = AssetBundleManager.LoadAssetAsync(
            revealConfig.RevealImagePath,
            typeof(Texture2D),
            loadInmediately: true);
        var colorTextureAssetBundle = AssetBundleManager.LoadAssetAsync(
            revealConfig.ColorImagePath,
            typeof(Texture2D),
            loadInmediately: true);
        var ops = new[] { originalTextureAssetBundle, revealTextureAssetBundle, colorTextureAssetBundle };
        
        // Polls once per frame until all three texture loads report done.
        while (ops.Any(x => !x.IsDone()))
        {
            yield return null;
        }
        
        _originalTexture = originalTextureAssetBundle.GetAsset<Texture2D>();
        _revealedImage = revealTextureAssetBundle.GetAsset<Texture2D>();
        _colorMaskTexture = colorTextureAssetBundle.GetAsset<Texture2D>();
        // The config's colour list replaces the serialized _badCluesColor before DustMinigameLogic
        // receives it.
        _badCluesColor = revealConfig.IncorrectCluesColors;
        
        RevealHUDManager.Instance.SetMainToolIcon(revealConfig.MainToolType);
    }

    private List<ScanElement> InstantiateElementsToPhoto(DustMinigameLogic dustlogic)
    {
        var targetDictionary = dustlogic.ColorTargets;
        foreach (var target in targetDictionary)
        {
            var element = new ScanElement();
            // Each target rectangle's midpoint is normalized by the colour-mask size and scaled to
            // the canvas resolution. For example, a 390x180 mask with x 100..200 and y 40..80
            // gives a midpoint of (150,60), normalized (0.385,0.333), which becomes (600,240) on
            // 1560x720.
            var clueMiddlePoint = new Vector2((target.Value.xMax + target.Value.xMin) / 2, (target.Value.yMax + target.Value.yMin) / 2);
            var cluePositionNormalized = new Vector2(clueMiddlePoint.x /  dustlogic.ColorMaskDimensions.x, clueMiddlePoint.y /  dustlogic.ColorMaskDimensions.y);
            var screenCluePosition = new Vector2(cluePositionNormalized.x * _canvasResolution.x, cluePositionNormalized.y * _canvasResolution.y);

            element.CluePosition = screenCluePosition;
            // A revealed target is Found, the state the camera photographs;
            // UpdateElementsToPhotoState applies the same mapping.
            element.State = target.Value.found ? MGScan.ScanElementState.Found : MGScan.ScanElementState.NotFound;
            element.Type = target.Value.isFalseLead ? MGScan.ScanElementType.FalseLead : MGScan.ScanElementType.Clue;
            element.Init(_photoLocationsParent);
            
            _elementsToPhoto.Add(element);
        }
        
        return _elementsToPhoto;
    }

    private void UpdateElementsToPhotoState(DustMinigameLogic dustlogic)
    {
        var targetDictionary = dustlogic.ColorTargets;
        foreach (var target in targetDictionary)
        {
            var clueMiddlePoint = new Vector2((target.Value.xMax + target.Value.xMin) / 2, (target.Value.yMax + target.Value.yMin) / 2);
            var cluePositionNormalized = new Vector2(clueMiddlePoint.x /  dustlogic.ColorMaskDimensions.x, clueMiddlePoint.y /  dustlogic.ColorMaskDimensions.y);
            var screenCluePosition = new Vector2(cluePositionNormalized.x * _canvasResolution.x, cluePositionNormalized.y * _canvasResolution.y);

            // The position is recomputed with the same formula used at creation and serves as the
            // lookup key. If two targets share a midpoint, the last matching element is the one
            // updated.
            var index = _elementsToPhoto.FindLastIndex(x => x.CluePosition == screenCluePosition);
            
            // A Photographed element is never moved back to Found or NotFound.
            if(_elementsToPhoto[index].State != MGScan.ScanElementState.Photographed)
            {
                _elementsToPhoto[index].State = target.Value.found ? MGScan.ScanElementState.Found : MGScan.ScanElementState.NotFound;
            }
        }
    }

    private void Update()
    {
        // Start is a coroutine that may yield for several frames, so Update can run before
        // _dustLogic exists.
        if (!ReferenceEquals(_dustLogic, null))
        {
            _dustLogic.UpdateLogic();
        }
    }

    
    /// <summary>
    /// Only the first button of the given type is changed. mustEnable true unlocks it, and false
    /// locks it with the animated transition.
    /// </summary>
    private void ChangeToolButtonActiveState(RevealTool activeToolButtonType, bool mustEnable)
    {
        foreach(var button in _buttons)
        {
            if (button.buttonType == activeToolButtonType)
            {
                button.DisableButton(!mustEnable, false);
                break;
            }
        }
    }

    protected override void onPressing(Vector2 fingerPos)
    {
        if (Singleton<MGController>.Instance.isTimerStopped() || !_isGameActive)
        {
            return;
        }
        if (_currentRevealTool == RevealTool.Dust)
        {
            _dustLogic.OnPressing(fingerPos);
        }
    }
    
    protected override void onPress(Vector2 fingerPos)
    {
        if (Singleton<MGController>.Instance.isTimerStopped() || !_isGameActive)
        {
            return;
        }
        switch (_currentRevealTool)
        {
            case RevealTool.Dust:
                _dustLogic.OnPress(fingerPos);
                break;

            case RevealTool.Photo:
                // States are refreshed from the dust logic right before the shot, so targets
                // revealed since the last press count as Found. The list goes by ref to the photo
                // logic.
                UpdateElementsToPhotoState(_dustLogic);
                _photoLogic.ExecutePhotography(_revealedImage, fingerPos, ref _elementsToPhoto);
                break;
        }
        
        //This resets the helper activation, ready to run again.
        ResetHelperActivation();
    }

    protected override void onRelease()
    {
        if (Singleton<MGController>.Instance.isTimerStopped() || !_isGameActive)
        {
            return;
        }

        switch (_currentRevealTool)
        {
            case RevealTool.Dust:
                _dustLogic.OnRelease();
                break;

            case RevealTool.Photo:
                RevealHUDManager.Instance.UpdateFalseCounters();
                RevealHUDManager.Instance.UpdateGoodCounters();
                break;
        }
        
        //This launches once the helper timer.
        StartCoroutine("CheckForHelperActivation");
    }

    public void ChangeMinigameTool(RevealTool nextTool)
    {
        _currentRevealTool = nextTool;
        RevealHUDManager.Instance.OnToolChanged(nextTool);
        if (RevealHelperLogic.Instance != null)
        {
            RevealHelperLogic.Instance.OnToolChanged(nextTool);    
        }
        
        // The lens is hidden first and shown again only in the Dust case.
        _dustLens.gameObject.SetActive(false);

        switch (_currentRevealTool)
        {
            case RevealTool.Photo:
                //Disable the Dust game tool!
                if (HasFoundAllClues())
                {
                    ChangeToolButtonActiveState(RevealTool.Dust, false);
                }
                break;

            case RevealTool.Dust:
                _dustLens.gameObject.SetActive(true);
                break;

            default:
                // Only Dust and Photo are handled; any other value throws.
                throw new ArgumentOutOfRangeException();
        }
        
        StartCoroutine("CheckForHelperActivation");
    }

    public void OnClueRevealed(DustMinigameLogic.TargetInfo target, int clueIndex)
    {
        RevealHUDManager.Instance.UpdateFalseCounters();
        RevealHUDManager.Instance.UpdateGoodCounters();

        if (HasFoundAllClues())
        {
            //Enable photo tool button!
            ChangeToolButtonActiveState(RevealTool.Photo, true);
        }
    }
    
    private void FinishMinigame(float delay = 0)
    {
        // The flag makes finishing one-shot: later calls return, and input handlers stop
        // responding.
        if (!_isGameActive) return;
        _isGameActive = false;
        StartCoroutine(DelayedMinigameFinish(delay));
    }

    IEnumerator DelayedMinigameFinish(float delay)
    {
        // The game is paused first, then the block completion is reported after the delay, which
        // defaults to 0.
        Singleton<MGController>.Instance.RequestPauseGame();
        yield return new WaitForSeconds(delay);
        Singleton<MGController>.Instance.MinigameBlockCompleted();
    }
    
#region HELPERS


    /// <summary>
    /// While in Dust with good clues still hidden, any NotFound element qualifies, false leads
    /// included. Otherwise only NotFound clues qualify. With none left, pos points at the first
    /// button of another tool type and no helper is shown.
    /// </summary>
    public void GetRandomHintPosition(out Vector3 pos)
    {
        
        List<ScanElement> activeElements = new List<ScanElement>();

        if (_currentRevealTool == RevealTool.Dust && !HasFoundAllClues())
        {
            activeElements = _elementsToPhoto.FindAll(e => e.State == MGScan.ScanElementState.NotFound);
        }
        else
        {
            activeElements = _elementsToPhoto.FindAll(e => e.State == MGScan.ScanElementState.NotFound && e.Type == MGScan.ScanElementType.Clue);
        }
        ResetHelperActivation();
        if (activeElements.Count == 0)
        {
            var button = _buttons.First(b => b.buttonType != _currentRevealTool);
            pos = button.transform.position;
            return;
        }
        
        // Random.Range with integer bounds excludes the upper bound, so the index stays within
        // 0..Count-1.
        pos = activeElements[UnityEngine.Random.Range(0, activeElements.Count)].TransformObject.position;
        ActivateHelper();
    }

    public void OnFtueGestureEnabled()
    {
        if (RevealHelperLogic.Instance == null)
        {
            return;
        }
        // The flag is read at Start to pick the one-second first wait, and by the dust helper to
        // add the FTUE helper.
        RevealHelperLogic.Instance.MustShowFtueHelper = true;
    }

    private void ResetHelperActivation()
    {
        if (RevealHelperLogic.Instance == null)
        {
            return;
        }
        RevealHelperLogic.Instance.HideAllHelpers();
        StopCoroutine("CheckForHelperActivation");
    }

    private void ActivateHelper()
    {
        if (RevealHelperLogic.Instance == null)
        {
            return;
        }
        
        // Helpers appear only while good clues remain hidden.
        if (!HasFoundAllClues())
        {
            RevealHelperLogic.Instance.ShowHelper(_currentRevealTool);               
        }
    }

    /// <summary>
    /// The default of 5 seconds applies only when no RevealHelperLogic instance exists; otherwise
    /// Start overwrites it.
    /// </summary>
    private float _timeToWaitToShowHelpers = 5;
    IEnumerator CheckForHelperActivation()
    {
        yield return new WaitForSeconds(_timeToWaitToShowHelpers);
        ActivateHelper();        
    }
        
#endregion

}
