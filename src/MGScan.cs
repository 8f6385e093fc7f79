/*
 * Runs a two-tool minigame: the player drags a lens over a picture to find elements, then switches
 * to a camera tool to photograph the found clues. Start may first replace the sprites, tint and
 * element list with those from the current scene's scan config. It then builds a private tinted
 * material, sets up every element, and creates the scan and photo logic objects and the HUD
 * buttons. Update and the input callbacks send finger positions to ScanMinigameLogic while the
 * scanner is selected and to PhotoMinigameLogic while the camera is selected. Scanning every clue
 * unlocks the photo button, photographing every clue ends the game through FinishMinigame, and a
 * tutorial step counter gates input and drives the narrative helpers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class MGScan : InputSystem.InputListener
{
    #region RCG
    /// <summary>
    /// Config taken from the scene's minigame model. It holds asset names for the two images, the
    /// tint and the elements. If SceneIndex is above None, Start ignores this config and keeps the
    /// serialized assets.
    /// </summary>
    public class RCGScanConfig : MinigameSceneModel.RCGMinigameConfig
    {
        public string ForegroundImagePath;
        public string ScannedBackgroundImage;
        public Color MultiplyColor;
        public List<ScanElement> ElementsToScan;
        public SceneManagement.SceneIndexEnum SceneIndex = SceneManagement.SceneIndexEnum.None;

        public RCGScanConfig(MinigameSceneModel.RCGMinigameConfig config) : base(config) { }

        public override void RegisterAssetDownload()
        {
            // Both images may live in the same bundle, so Distinct makes sure each bundle is
            // registered only once.
            List<string> bundlePaths = new List<string>()
            {
                AssetBundles.AssetBundleManager.GetAssetBundleForAssetName(ForegroundImagePath),
                AssetBundles.AssetBundleManager.GetAssetBundleForAssetName(ScannedBackgroundImage)
            };
            foreach (string path in bundlePaths.Distinct())
                AssetBundles.AssetBundleManager.RegisterAssetBundleDownload(path);
        }

        public override IEnumerator LoadAssets()
        {
            List<string> bundles = new List<string>()
            {
                AssetBundles.AssetBundleManager.GetAssetBundleForAssetName(ForegroundImagePath),
                AssetBundles.AssetBundleManager.GetAssetBundleForAssetName(ScannedBackgroundImage)
            };
            // Each distinct bundle is loaded once, and its operation is added to the inherited
            // list before the base LoadAssets runs.
            foreach (string bundle in bundles.Distinct())
                _assetBundleOperations.Add(AssetBundles.AssetBundleManager.LoadAllAssets<UnityEngine.Object>(bundle, false));

            yield return base.LoadAssets();
        }
    }
    #endregion

    [Header("Minigame Buttons")]
    [SerializeField]
    protected List<ScanHUDButton> _buttons = new List<ScanHUDButton>();

    [Header("Prefabs")]
    [SerializeField]
    protected ScanFeedback _scanFeedbackPrefab = null;
    [SerializeField]
    protected ClueFeedback _scanCluePrefab = null;
    public PolaroidFeedback PolaroidPrefab = null;

    [Header("Instances Parents")]
    [SerializeField]
    protected RectTransform _scanFeedbackParent = null;
    [SerializeField]
    protected RectTransform _scanCluesParent = null;
    public RectTransform PolaroidsParent = null;
    [SerializeField]
    protected RectTransform _cluesParent = null;

    [SerializeField]
    protected Image _foregroundImage = null;
    public Image ScannedImage = null;
    [SerializeField]
    protected Sprite _foregroundSprite = null;
    public Sprite ScannedBackgroundSprite = null;

    [Header("Scan Parameters")]
    [SerializeField]
    private Vector2 _canvasResolution = new Vector2(1560, 720);
    public List<ScanElement> ElementsToScan = new List<ScanElement>();

    [Header("Scan Presentation")]
    [SerializeField]
    protected Color _nonScannedColor = new Color(0.2f, 0.313f, 0.737f);
    [Tooltip("Scan Finger Anchor, where the lense will be anchored when move by the player")]
    [SerializeField]
    protected Vector3 _fingerAnchorPosition = new Vector3(100, -100, 0);
    public AudioAnimationEvent LensAudioEvent { get; private set; }
    public float _lensDistanceThreshold = 140;

    [SerializeField]
    [Tooltip("For testing purposes (must be changed in gamesparks)")]
    private float _scanDetectionThresholdRadius = 0.18f;
    [NonSerialized]
    public float ScanDetectionThreshHoldRadius = 0f;

    [Header("Scanner Tool Presentation")]
    public Image ScanBorder = null;
    [Tooltip("Object that moves the lens, displaced from center to avoid being blocked by finger")]
    public RectTransform LensPointer = null;
    [Tooltip("Actual center of the lens")]
    public RectTransform LensCenter = null;
    [NonSerialized]
    public RectTransform AnchorRT = null;

    [Header("Ftue only")]
    public GameObject[] ftueHelpers;
    public GameObject scanHelper;
    /// <summary>
    /// -1 means no tutorial is running. Only StartFtueStep changes it, and the code below reacts to
    /// steps 0 to 4.
    /// </summary>
    private int _ftueState = -1;

    /// <summary>
    /// Collects the tutorial helper of each clue feedback scanned while the state is 1 or 2. Step 4
    /// reads entries 0 and 1, so at least two clues must be scanned in those states first.
    /// </summary>
    private List<GameObject> _clueFtueHelper = new List<GameObject>();

    public Camera GameCamera = null;
    public CanvasScaler CanvasScaler = null;
    public Canvas GameCanvas = null;

    protected ScanTool _currentScanTool = ScanTool.Scanner;

    protected bool _isGameActive = false;
    [NonSerialized]
    public int FoundCluesAmount = 0;
    protected int _falseLeadsAmount = 0;
    protected int _scannedLeadsAmount = 0;

    protected PhotoMinigameLogic _photoLogic = null;
    protected ScanMinigameLogic _scanLogic = null;

    protected bool isInitialized = false;

    private void Awake()
    {
        // LensPointer must carry an AudioAnimationEvent, because the tool switch and tutorial step
        // 3 stop its sound.
        LensAudioEvent = LensPointer.GetComponent<AudioAnimationEvent>();

        if (ftueHelpers != null)
        {
            for (int i = 0; i < ftueHelpers.Length; i++)
                ftueHelpers[i].SetActive(false);            
        }

        ScanDetectionThreshHoldRadius = (float)Singleton<GlobalConfigManager>.Instance.Minigame.ScanLensThresholdDetectionRadius;
        // The anchor is created at runtime as a child of LensCenter. Because SetParent is called
        // with false, the anchored offset below is measured from the lens centre.
        AnchorRT = new GameObject("LenseAnchor", typeof(RectTransform)).GetComponent<RectTransform>();
        AnchorRT.SetParent(LensCenter, false);
        AnchorRT.anchoredPosition3D = _fingerAnchorPosition;

        // The state is still -1 at this point, so this call only hides the scan helper.
        ActiveScanHelper(false);
    }

    /// <summary>
    /// Shows or hides the scan helper. In tutorial states 0 and 2 it also toggles the narrative
    /// dialogue helper the opposite way, with a trigger chosen by the state. Showing the helper in
    /// state 0 advances the tutorial.
    /// </summary>
    public void ActiveScanHelper(bool value)
    {
        if (scanHelper != null)
        {
            scanHelper.SetActive(value);

            if (_ftueState == 0 || _ftueState == 2)
            {
                NarrativesSystem.NarrativeSceneController narrativeScene = Singleton<SceneManagement.SceneTransitionManager>.Instance.GetLastSceneControllerOnScreen() as NarrativesSystem.NarrativeSceneController;
                if (narrativeScene != null)
                {
                    string animationTrigger = _ftueState == 0 ? "DragRingToLeft" : "DragRingToRight";  
                    narrativeScene.ToggleDialogueHelper(animationTrigger, !value);
                }

                if(value == true && _ftueState == 0)
                {
                    CheckForFTUEProgress();
                }
            }
        }
    }
    
    /// <summary>
    /// Runs as a coroutine. isInitialized stays false until the very end, so Update does nothing
    /// while the injected assets are still loading.
    /// </summary>
    protected IEnumerator Start()
    {        
        MinigameSceneController minigameSceneController = Singleton<SceneManagement.SceneTransitionManager>.Instance.CurrentSceneController as MinigameSceneController;
        RCGScanConfig scanConfig = minigameSceneController != null && minigameSceneController.MinigameModel != null ? minigameSceneController.MinigameModel.MinigameConfig as RCGScanConfig : null;
        bool hasSceneOverride = false;
        if (scanConfig != null && scanConfig.SceneIndex > SceneManagement.SceneIndexEnum.None)
            hasSceneOverride = true;

        // Config assets are injected only when there is a scan config and no scene override; otherwise
        // the serialized sprites and elements stay.
        if (scanConfig != null && !hasSceneOverride)
            yield return InjectRCG(scanConfig);

        // The material is copied so that setting its texture and tint does not change the shared
        // material asset.
        ScannedImage.material = Instantiate(ScannedImage.material);
        _foregroundImage.sprite = _foregroundSprite;
        ScannedImage.material.SetTexture("_MainTexture", ScannedBackgroundSprite.texture);
        ScannedImage.material.SetColor("_MultiplyColor", _nonScannedColor);

        foreach (ScanElement element in ElementsToScan)
        {
            // Every element is set to Clue here, whatever type it had in the config or the scene.
            element.Type = ScanElementType.Clue;
            element.Init(_cluesParent);
        }

        _photoLogic = new PhotoMinigameLogic(GameCamera, GameCanvas, PolaroidPrefab, PolaroidsParent, ScannedBackgroundSprite.texture, _canvasResolution, FinishMinigame);
        _scanLogic = new ScanMinigameLogic(this);

        Singleton<ScanHUDManager>.Instance.Init(this);
        foreach (ScanHUDButton button in _buttons)
        {
            // The photo button starts without press interaction and the scanner button starts
            // active. ChangeToolButtonActiveState enables the photo button once all clues are
            // found.
            bool mustDisablePressInteraction = button.buttonType == ScanTool.Photo ? true : false;
            bool isActiveOnStart = button.buttonType == ScanTool.Scanner ? true : false;
            button.Init(ChangeMinigameTool, false, mustDisablePressInteraction, isActiveOnStart);
        }

        _isGameActive = true;
        isInitialized = true;
    }

    /// <summary>
    /// Starts loading both textures, checks every frame until both loads are done, and only then
    /// replaces the element list, the sprites and the tint.
    /// </summary>
    IEnumerator InjectRCG(MinigameSceneModel.RCGMinigameConfig config)
    {
        RCGScanConfig scanConfig = config as RCGScanConfig;

        AssetBundles.AssetBundleLoadAssetOperation[] ops = new AssetBundles.AssetBundleLoadAssetOperation[2];
        ops[0] = AssetBundles.AssetBundleManager.LoadAssetAsync(scanConfig.ForegroundImagePath, typeof(Texture2D), true);
        ops[1] = AssetBundles.AssetBundleManager.LoadAssetAsync(scanConfig.ScannedBackgroundImage, typeof(Texture2D), true);

        while (ops.Any(x => !x.IsDone()))
            yield return null;

        ElementsToScan = scanConfig.ElementsToScan;
        _foregroundSprite = LoadSprite(ops[0].GetAsset<Texture2D>());
        ScannedBackgroundSprite = LoadSprite(ops[1].GetAsset<Texture2D>());
        _nonScannedColor = scanConfig.MultiplyColor;
    }

    Sprite LoadSprite(Texture2D t2d)
    {
        // The sprite covers the whole texture and has a centred pivot.
        Sprite sprite = Sprite.Create(t2d, new Rect(0.0f, 0.0f, t2d.width, t2d.height), new Vector2(0.5f, 0.5f));
        sprite.name = t2d.name;
        return sprite;
    }
    /// <summary>
    /// Ignored once the game has ended. The lens is hidden and its sound stopped before the switch,
    /// and only the scanner case shows the lens again.
    /// </summary>
    public void ChangeMinigameTool(ScanTool nextTool)
    {
        if (!_isGameActive)
            return;

        _currentScanTool = nextTool;
        Singleton<ScanHUDManager>.Instance.OnToolChanged(_currentScanTool);

        LensPointer.gameObject.SetActive(false);
        Singleton<MAAudioManager>.Instance.StopSound(LensAudioEvent.SoundEvent);
        switch (_currentScanTool)
        {
            case ScanTool.Scanner:
                LensPointer.gameObject.SetActive(true);
                break;

            case ScanTool.Photo:
                CheckForFTUEProgress();
                // Shows the clue feedback of the most recently scanned element again when the
                // player switches to the camera.
                if (_scanLogic.LatestScannedElement != null && _scanLogic.LatestScannedElement.GetClueFeedback() != null) 
                {
                    _scanLogic.LatestScannedElement.GetClueFeedback().Display();
                }
                // Once every clue is found, the scanner button is disabled so the player cannot
                // switch back.
                if (HasFoundAllClues())
                    ChangeToolButtonActiveState(ScanTool.Scanner, false);
                break;
        }
    }

    /// <summary>
    /// Acts on the first button of the given type only. It passes !mustEnable to DisableButton, so
    /// true enables the button.
    /// </summary>
    private void ChangeToolButtonActiveState(ScanTool activeToolButtonType, bool mustEnable)
    {
        foreach (ScanHUDButton button in _buttons)
        {
            if (button.buttonType == activeToolButtonType)
            {
                button.DisableButton(!mustEnable, false);
                break;
            }
        }
    }

    private void Update()
    {
        if (!isInitialized)
            return;

        if (!_isGameActive)
            return;

        // The lens is evaluated each frame only while the game is initialised and active, the
        // timer is running, and the scanner is selected.
        if (Singleton<MGController>.Instance != null && Singleton<MGController>.Instance.isTimerStopped())
            return;

        if (_currentScanTool == ScanTool.Scanner)
            _scanLogic.EvaluateLensPosition();
    }

    /// <summary>
    /// Guarded by _isGameActive, so repeated calls, such as extra taps after the last photo, finish
    /// the game only once. The game is paused at once, and completion is reported after the delay
    /// (3 seconds when called from the photo logic).
    /// </summary>
    public void FinishMinigame(float delay = 0.0f)
    {
        if (!_isGameActive)
            return;
        
        _isGameActive = false;

        StartCoroutine(DelayedMinigameFinish(delay));
    }

    IEnumerator DelayedMinigameFinish(float delay)
    {
        Singleton<MGController>.Instance.RequestPauseGame();

        yield return new WaitForSeconds(delay);

        Singleton<MGController>.Instance.MinigameBlockCompleted();
    }


    /// <summary>
    /// With the scanner selected, hints point at elements not yet found. With the camera selected,
    /// they point at found clues not yet photographed. If no element qualifies, the hint points at
    /// the first button of the other tool; for example, once every element is scanned, it points at
    /// the photo button.
    /// </summary>
    public void GetRandomHintPosition(out Vector3 pos)
    {
        List<ScanElement> elementsToCheck = new List<ScanElement>();

        if (_currentScanTool == ScanTool.Scanner)
            elementsToCheck = ElementsToScan.FindAll(e => e.State == ScanElementState.NotFound);
        else
            elementsToCheck = ElementsToScan.FindAll(e => e.State == ScanElementState.Found && e.Type == ScanElementType.Clue);

        if (elementsToCheck.Count == 0)
        {
            ScanHUDButton button = _buttons.First(b => b.buttonType != _currentScanTool);
            pos = button.transform.position;
        }
        else
            pos = elementsToCheck[UnityEngine.Random.Range(0, elementsToCheck.Count)].TransformObject.position;
    }

    public void OnElementScanned(ScanElement element)
    {
        // Two feedback objects are spawned at the scan border. The scan feedback shows whether the
        // element was good or bad, and the clue feedback is attached to the element and later
        // removed when the element is photographed.
        RectTransform poolableInstance = Instantiate(_scanFeedbackPrefab).GetComponent<RectTransform>();
        ScanFeedback poolableComponent = poolableInstance.GetComponent<ScanFeedback>();
        poolableInstance.SetParent(_scanFeedbackParent);
        poolableInstance.position = ScanBorder.transform.position;
        poolableInstance.localScale = Vector3.one;

        poolableInstance = Instantiate(_scanCluePrefab).GetComponent<RectTransform>();
        ClueFeedback pools = poolableInstance.GetComponent<ClueFeedback>();
        poolableInstance.SetParent(_scanCluesParent);
        poolableInstance.position = ScanBorder.transform.position;
        poolableInstance.localScale = Vector3.one;
        // _scannedLeadsAmount goes up only at the end of this method, so the first scanned element
        // passes 0, the second 1, and so on.
        pools.Init(GameCamera, _scannedLeadsAmount);

        element.SetClueFeedback(pools);
        // Score feedback is placed at the clue feedback's score pivot, converted to screen space.
        Singleton<HUDManager>.Instance.OnRightAction(RectTransformUtility.WorldToScreenPoint(GameCamera, pools.GetProperScorePivot().position));

        CheckForFTUEProgress();

        switch (element.Type)
        {
            case ScanElementType.Clue:
                poolableComponent.Init(true);
                FoundCluesAmount++;
                Singleton<ScanHUDManager>.Instance.UpdateGoodCounters();

                // Only clues found during tutorial states 1 and 2 supply helpers for step 4.
                if (_ftueState == 1 || _ftueState == 2)
                {
                    _clueFtueHelper.Add(pools._ftueHelper);
                }
                break;

            case ScanElementType.FalseLead:
                poolableComponent.Init(false);
                _falseLeadsAmount++;
                Singleton<ScanHUDManager>.Instance.UpdateFalseCounters();
                break;
        }
        
        // The photo button is enabled once the number of found clues equals the number of clues.
        // With no clues at all, this holds on the first scan.
        if (HasFoundAllClues())
            ChangeToolButtonActiveState(ScanTool.Photo, true);

        _scannedLeadsAmount++;

        if (ftueHelpers != null)
        {
            for (int i = 0; i < ftueHelpers.Length; i++)
                ftueHelpers[i].SetActive(false);
        }

        // All tutorial helpers are hidden after any scan, and the tutorial manager is then
        // notified.
        Singleton<FTUEManager>.Instance.ExtraEnableEvent();
    }

    /// <summary>
    /// A tap starts a scan check when the scanner is selected, or takes a photo when the camera is
    /// selected. Taps are ignored while the timer is stopped.
    /// </summary>
    protected override void onPress(Vector2 fingerPos)
    {
        if (Singleton<MGController>.Instance != null && Singleton<MGController>.Instance.isTimerStopped())
            return;

        if (_currentScanTool == ScanTool.Scanner && _scanLogic != null)
            _scanLogic.CheckScanLensPosition(fingerPos);
        else if (_currentScanTool == ScanTool.Photo && _photoLogic != null)
        {

            // In tutorial step 4, a tap on an element whose clue helper is not shown is ignored.
            // Taps that hit no element still go through and count as wrong.
            if(_ftueState == 4)
            {
                ScanElement scanningElement = _photoLogic.GetElementToPhoto(fingerPos, ElementsToScan);
                ClueFeedback element = scanningElement != null ? scanningElement.GetClueFeedback() : null;
                if (element != null && element._ftueHelper.activeInHierarchy == false) 
                    return;
            }

            _photoLogic.ExecutePhotography(ScannedBackgroundSprite.texture, fingerPos, ref ElementsToScan);
            CheckForFTUEProgress();
        }
    }

    protected override void onPressing(Vector2 fingerPos)
    {
        if (Singleton<MGController>.Instance != null && Singleton<MGController>.Instance.isTimerStopped())
            return;

        // Dragging the lens is blocked during tutorial state 1.
        if (_currentScanTool == ScanTool.Scanner)
        {
            if (_ftueState == 1)
                return;
            if (_scanLogic != null)
                _scanLogic.UpdateScanLensPosition(fingerPos);
        }
    }

    protected override void onRelease()
    {
        if (Singleton<MGController>.Instance != null && Singleton<MGController>.Instance.isTimerStopped())
            return;

        if (_currentScanTool == ScanTool.Scanner && _scanLogic != null)
            _scanLogic.CancelDrag();
    }

    #region Getters
    public int GetCurrentClues()
    {
        return FoundCluesAmount;
    }

    public int GetCurrentFalseLeads()
    {
        return _falseLeadsAmount;
    }

    /// <summary>
    /// Counted from the element list on every call, so replacing ElementsToScan changes the totals
    /// right away.
    /// </summary>
    public int GetMaxClues() => ElementsToScan.Count(x => x.Type == ScanElementType.Clue);
    public int GetMaxFalseLeads() => ElementsToScan.Count(x => x.Type == ScanElementType.FalseLead);

    /// <summary>
    /// Uses exact equality. When the list has no clues, this is true from the start.
    /// </summary>
    public bool HasFoundAllClues()
    {
        return GetCurrentClues() == GetMaxClues();
    }

    public bool HasFoundAllFalseLeads()
    {
        return GetCurrentFalseLeads() == GetMaxFalseLeads();
    }
    #endregion

    #region FTUE
    /// <summary>
    /// Copies the step into the scan logic. Step 2 shows ftueHelpers[2], so that array needs at
    /// least three entries. Step 3 hides the lens and stops its sound. Step 4 shows the second clue
    /// helper and hides the camera brackets dialogue helper.
    /// </summary>
    public void StartFtueStep(int step)
    {
        _ftueState = step;
        _scanLogic.FtueState = _ftueState;

        if (step == 2)
        {
            ftueHelpers[_ftueState].SetActive(true);
        }
        else if(step == 3)
        {
            LensPointer.gameObject.SetActive(false);
            Singleton<MAAudioManager>.Instance.StopSound(LensAudioEvent.SoundEvent);
        }
        else if (step == 4)
        {
            _clueFtueHelper[1].SetActive(true);

            NarrativesSystem.NarrativeSceneController narrativeScene = Singleton<SceneManagement.SceneTransitionManager>.Instance.GetLastSceneControllerOnScreen() as NarrativesSystem.NarrativeSceneController;
            if (narrativeScene != null)
                narrativeScene.ToggleDialogueHelper("CameraBrackets", false);
        }
    }
    /// <summary>
    /// In states 0 to 2, every call advances the narrative. State 3 moves straight to step 4. In
    /// state 4, the first clue helper is shown once anything is photographed, and the step
    /// completes when every element in the list is photographed.
    /// </summary>
    public void CheckForFTUEProgress()
    {
        if (_ftueState < 0)
        {            
            return;
        }

        if (_ftueState < 3)
            CompleteFTUEStep();
        else if (_ftueState == 3)
        {
            StartFtueStep(4);
            return;
        }
        else if(_ftueState == 4)
        {
            int photographedCount = ElementsToScan.FindAll(e => e.State == ScanElementState.Photographed).Count;
            if (photographedCount > 0)            
                _clueFtueHelper[0].SetActive(true);            

            if (photographedCount == ElementsToScan.Count)
            {
                CompleteFTUEStep();
            }
        }
    }

    public void CompleteFTUEStep()
    {
        Singleton<NarrativesSystem.NarrativesManager>.Instance.PlayNextStep();
    }

    public void OnFTUETriggerCompleted()
    {
        Singleton<FTUEManager>.Instance.ExtraEnableEvent();
    }
    #endregion

    #region Presentation
    /// <summary>
    /// NotFound and Found drive the hints and photo checks. PhotoMinigameLogic sets Photographed
    /// after taking a picture, which stops the same element from being photographed again.
    /// </summary>
    [Serializable]
    public enum ScanElementState
    {
        Found,
        NotFound,
        Photographed
    }

    [Serializable]
    public enum ScanElementType
    {
        Clue,
        FalseLead
    }

    [Serializable]
    public enum ScanTool
    {
        Scanner,
        Photo
    }
    #endregion
}
