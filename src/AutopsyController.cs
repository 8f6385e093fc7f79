/*
 * Runs an autopsy minigame as a series of parts, played in order. A start animation plays first,
 * and then each AutopsyActionBase in autopsiesConfig is enabled and given this controller. Touches
 * go to the active part only when the selected tool equals the tool the part requires. Each part's
 * end animation leads into the next part, or completes the minigame block after the last part. A
 * pair of timers drives the hints: after a delay the required tool's button is highlighted, and
 * once that tool is held without pressing for a while, body helpers are shown through
 * WoundsHelperLogic.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SceneManagement;
using NarrativesSystem;
using AssetBundles;

public class AutopsyController : InputSystem.InputListener
{
    public Camera mainCamera;

    [Header("Animation Area")]
    public Animator animator;
    /// <summary>
    /// Animator state played before part 0; when it is empty, the coroutine skips the animation and
    /// only waits for narratives.
    /// </summary>
    public string startAnimation;

    [Header("Autopsy Parts")]
    public AutopsyPartConfig[] autopsiesConfig;

    [Header("Tray Config")]
    public TrayController trayController;

    [Header("Highlight Config")]
    public float highlightActiveTime = 5f;
    /// <summary>
    /// Seconds without a press using the correct tool before body helpers are shown; each press or
    /// drag restarts this countdown.
    /// </summary>
    public float highlightReactiveTime = 3f;

    /// <summary>
    /// Set by HUD pause and resume and by narratives that block input; it pauses the part's
    /// InternalUpdate and the touch handlers, but not the timers.
    /// </summary>
    bool                    _inputBlocked;
    int                     _currentAutopsyPart;
    AutopsyActionBase       _currentAutopsyPartConfig;
    Texture2D               _partMaskTexture;
    MinigameSceneController _minigameSceneController;

    /// <summary>
    /// True once the highlight phase has fired for the current required tool; Update needs it
    /// before it shows body helpers.
    /// </summary>
    bool  _activeHighlight;
    bool  _showingBodyHighlight;
    float _highlightActiveTimer;
    /// <summary>
    /// Starts negative, so helpers can appear as soon as the highlight phase is active and the
    /// correct tool is held.
    /// </summary>
    float _highlightReactiveTimer = -1f;

    List<Vector3> _partPhotoPositions = new List<Vector3>();

    /// <summary>
    /// AutopsyTools.Max means no tool: while the correct tool is Max, no highlight fires and all
    /// touch input is ignored.
    /// </summary>
    AutopsyTools _correctTool = AutopsyTools.Max;
    AutopsyTools _currentTool = AutopsyTools.Max;

    /// <summary>
    /// Static, so the last picked tool carries across parts and controller instances;
    /// StartAutopsyPart restores it as current.
    /// </summary>
    static AutopsyTools _lastUsedTool = AutopsyTools.Max;

    public delegate void onEndAnimationHandler();

    [System.Serializable]
    public class AutopsyPartConfig
    {
        public AutopsyActionBase autopsyConfig;
        public string endAnimation;
        public string guideNarrative;
    }

    public class RCGAutopsyConfig : MinigameSceneModel.RCGMinigameConfig
    {
        public SceneIndexEnum sceneIndex;

        public RCGAutopsyConfig(MinigameSceneModel.RCGMinigameConfig config) : base(config)
        {
        }

        /// <summary>
        /// The bundle name is the enum value's name, as given by ToString.
        /// </summary>
        public override void RegisterAssetDownload()
        {
            string bundleName = sceneIndex.ToString();
            AssetBundleManager.RegisterAssetBundleDownload(bundleName, true);
        }
    }

    public AutopsyActionBase CurrentAutopsyPartConfig
    {
        get { return _currentAutopsyPartConfig; }
    }

    public Texture2D PartMaskTexture
    {
        get { return _partMaskTexture; }
        set { _partMaskTexture = value; }
    }

    public List<Vector3> PartPhotoPositions
    {
        get { return _partPhotoPositions; }
        set { _partPhotoPositions = value; }
    }

    public AutopsyTools CorrectTool
    {
        get { return _correctTool; }
    }

    public AutopsyTools CurrentTool
    {
        get { return _currentTool; }
    }

    public bool ShowingBodyHighlight
    {
        get { return _showingBodyHighlight; }
    }

    /// <summary>
    /// Wakes every part's actions but disables each part component, so only the part started by
    /// StartAutopsyPart updates; the tray starts hidden.
    /// </summary>
    void Awake()
    {
        for (int i = 0; i < autopsiesConfig.Length; i++)
        {
            autopsiesConfig[i].autopsyConfig.AwakeActions();
            autopsiesConfig[i].autopsyConfig.enabled = false;
        }

        if (trayController != null)
            trayController.gameObject.SetActive(false);
    }

    void Start()
    {
        _minigameSceneController = SceneTransitionManager.Instance.CurrentSceneController as MinigameSceneController;

        // The game is paused until the start animation and any narrative finish, and only then
        // does part 0 begin.
        StartCoroutine(animationAndDelayedAction(animator, startAnimation, afterStartAnim));

        HUDManager.Instance.PauseListener  += () => { _inputBlocked = true; };
        HUDManager.Instance.ResumeListener += () => { _inputBlocked = false; };
    }

    void afterStartAnim()
    {
        // Wound helpers are set up once, with this controller, before part 0 starts.
        WoundsHelperLogic.Instance.InitializeHelper(this);
        StartAutopsyPart(0);
    }

    /// <summary>
    /// Enables and inits the part before the tool UI reads this controller, then plays the part's
    /// guide narrative and resets the highlight state.
    /// </summary>
    void StartAutopsyPart(int part)
    {
        _currentAutopsyPart = part;
        _currentAutopsyPartConfig = autopsiesConfig[_currentAutopsyPart].autopsyConfig;
        _currentAutopsyPartConfig.enabled = true;
        _currentAutopsyPartConfig.Init(this);

        // Buttons are shown for the tools of all parts together, not just this part's tools; see
        // GetCurrentAutopsyTools.
        AutopsyToolsLogic.Instance.InitializeForAutopsyPart(this);

        playNarrative(autopsiesConfig[_currentAutopsyPart].guideNarrative);

        _highlightActiveTimer = highlightActiveTime;
        _showingBodyHighlight = false;
        _activeHighlight = false;
        // Assigned directly, so setCurrentTool's highlight resets do not run here.
        _currentTool = _lastUsedTool;
    }

    void Update()
    {
        float deltaTime = Time.deltaTime;

        if (_currentAutopsyPartConfig != null && !_inputBlocked)
            _currentAutopsyPartConfig.InternalUpdate(deltaTime);

        _highlightActiveTimer -= deltaTime;
        // Example: with highlightActiveTime 5, the phase turns on once, 5 s after the timer was
        // reset; the button is highlighted only if the wrong tool is held at that moment.
        if (_correctTool != AutopsyTools.Max && _highlightActiveTimer < 0f && !_activeHighlight)
        {
            _activeHighlight = true;
            if (_currentTool != _correctTool)
                AutopsyToolsLogic.Instance.SetHighlight(_correctTool);
        }

        _highlightReactiveTimer -= deltaTime;
        // After setCorrectTool the timer is -1, so helpers show at once; a press sets it to
        // highlightReactiveTime, which delays them by that long.
        if (_activeHighlight && _currentTool == _correctTool && _highlightReactiveTimer < 0f)
            ToggleHelpers(true);
    }

    /// <summary>
    /// Calls WoundsHelperLogic only when the state changes, so repeated calls from Update with the
    /// same value do nothing.
    /// </summary>
    public void ToggleHelpers(bool showHelper)
    {
        if (_showingBodyHighlight && !showHelper)
            WoundsHelperLogic.Instance.DeactivateAllHelpers();
        else if (!_showingBodyHighlight && showHelper)
            WoundsHelperLogic.Instance.ShowHelper();

        _showingBodyHighlight = showHelper;
    }

    /// <summary>
    /// Zeroing both timers makes the next Update start the highlight phase and, if the correct tool
    /// is held, show helpers right away.
    /// </summary>
    public void HintHurryHighlights()
    {
        _highlightActiveTimer = 0f;
        _highlightReactiveTimer = 0f;
    }

    /// <summary>
    /// Union of every part's tools, with no duplicates, in first-seen order; parts using [A,B] and
    /// [B,C] give [A,B,C].
    /// </summary>
    public List<AutopsyTools> GetCurrentAutopsyTools()
    {
        List<AutopsyTools> tools = new List<AutopsyTools>();
        foreach (var partConfig in autopsiesConfig)
        {
            foreach (var tool in partConfig.autopsyConfig.ToolsToUse)
            {
                if (!tools.Contains(tool))
                    tools.Add(tool);
            }
        }
        return tools;
    }

    public void EndAutopsyPart()
    {
        // Setting Max first makes the touch handlers ignore input during the end animation.
        setCorrectTool(AutopsyTools.Max);
        _currentAutopsyPartConfig.EndRoutine();
        NarrativesManager.Instance.FinishNarrative();

        StartCoroutine(animationAndDelayedAction(animator, autopsiesConfig[_currentAutopsyPart].endAnimation, afterEndPartAnim));
    }

    void afterEndPartAnim()
    {
        if (_currentAutopsyPart < autopsiesConfig.Length - 1)
            StartAutopsyPart(_currentAutopsyPart + 1);
        else
            MGController.Instance.MinigameBlockCompleted();
    }

    /// <summary>
    /// Null or empty names are skipped; a narrative marked blockInput keeps input blocked until its
    /// completion coroutine clears the flag.
    /// </summary>
    public void playNarrative(string narrative)
    {
        if (string.IsNullOrEmpty(narrative))
            return;

        NarrativeConfig config = NarrativesManager.Instance.GetNarrativeConfig(narrative, this).Clone();
        if (config.blockInput)
        {
            _inputBlocked = true;
            config.OnComplete = OnEndNarrative;
        }

        NarrativesManager.Instance.StartNarrative(config, -1f, true, null, false);
    }

    /// <summary>
    /// Unblocks one frame after the narrative completes, so input in that frame is still ignored.
    /// </summary>
    IEnumerator OnEndNarrative()
    {
        yield return null;
        _inputBlocked = false;
    }

    /// <summary>
    /// Pauses the game, plays the state from its start on layer 0, and waits until the animator
    /// reports that state and then for its length. It then waits until no narrative is showing
    /// before it runs the callback and resumes the game.
    /// </summary>
    IEnumerator animationAndDelayedAction(Animator anim, string animationName, onEndAnimationHandler onEndAnim)
    {
        MGController.Instance.RequestPauseGame();

        if (!string.IsNullOrEmpty(animationName))
        {
            anim.Play(animationName, 0, 0f);
            // The new state may not show up in the state info in the same frame as Play, so the
            // wait for its length starts only once it is reported.
            while (!anim.GetCurrentAnimatorStateInfo(0).IsName(animationName))
                yield return null;

            yield return new WaitForSeconds(anim.GetCurrentAnimatorStateInfo(0).length);
        }

        while (NarrativesManager.Instance.IsShowingNarrative())
            yield return null;

        onEndAnim();
        MGController.Instance.RequestResumeGame();
    }

    /// <summary>
    /// Presses are ignored when they land over UI, when input is blocked or when no tool is
    /// required; with the wrong tool held, the HUD shows a wrong action at the finger.
    /// </summary>
    protected override void onPress(Vector2 fingerPos)
    {
        if (AutopsyToolsLogic.Instance.IsUIElement || _inputBlocked || _correctTool == AutopsyTools.Max)
            return;

        if (_currentAutopsyPartConfig != null)
        {
            if (_currentTool == _correctTool)
            {
                _highlightReactiveTimer = highlightReactiveTime;
                _currentAutopsyPartConfig.onPress(fingerPos);

                RaycastHit hit;
                Ray ray = mainCamera.ScreenPointToRay(fingerPos);
                // Only colliders that have a MeshFilter are passed to the part for a hit check.
                if (Physics.Raycast(ray, out hit))
                {
                    MeshFilter meshFilter = hit.collider.GetComponent<MeshFilter>();
                    if (meshFilter != null)
                        _currentAutopsyPartConfig.checkHit(fingerPos, meshFilter, hit);
                }
            }
            else
            {
                HUDManager.Instance.OnWrongAction(fingerPos);
            }
        }
    }

    /// <summary>
    /// Unlike onPress, this makes no UI check and gives no wrong-tool feedback; a drag with the
    /// correct tool keeps sending hits every frame.
    /// </summary>
    protected override void onPressing(Vector2 fingerPos)
    {
        if (_correctTool == AutopsyTools.Max)
            return;

        if (_currentAutopsyPartConfig == null || _inputBlocked)
            return;

        if (_currentTool != _correctTool)
            return;

        _highlightReactiveTimer = highlightReactiveTime;
        _currentAutopsyPartConfig.onPressing(fingerPos);

        RaycastHit hit;
        Ray ray = mainCamera.ScreenPointToRay(fingerPos);
        if (Physics.Raycast(ray, out hit))
        {
            MeshFilter meshFilter = hit.collider.GetComponent<MeshFilter>();
            if (meshFilter != null)
                _currentAutopsyPartConfig.checkHit(fingerPos, meshFilter, hit);
        }
    }

    /// <summary>
    /// No UI check here, so a release over a button still reaches the part when the correct tool is
    /// held.
    /// </summary>
    protected override void onRelease()
    {
        if (_inputBlocked || _correctTool == AutopsyTools.Max)
            return;

        if (_currentAutopsyPartConfig != null)
        {
            if (_currentTool != _correctTool)
                return;

            _currentAutopsyPartConfig.onRelease();
        }
    }

    /// <summary>
    /// Restarts the highlight cycle for the new tool and clears button and body highlights; passing
    /// Max turns off the cycle and touch input.
    /// </summary>
    public void setCorrectTool(AutopsyTools tool)
    {
        _correctTool = tool;
        _highlightActiveTimer = highlightActiveTime;
        _showingBodyHighlight = false;
        _activeHighlight = false;

        AutopsyToolsLogic.Instance.RemoveHighlightAllButtons();
        WoundsHelperLogic.Instance.DeactivateAllHelpers();

        _highlightReactiveTimer = -1f;
    }

    /// <summary>
    /// Always returns true. Picking the correct tool clears button highlights and restarts the
    /// timers; picking another real tool resets state only if body helpers were showing.
    /// </summary>
    public bool setCurrentTool(AutopsyTools tool)
    {
        _currentTool = tool;
        _lastUsedTool = tool;

        if (_correctTool != AutopsyTools.Max)
        {
            if (_currentTool == _correctTool)
            {
                _highlightActiveTimer = highlightActiveTime;
                _activeHighlight = false;
                _showingBodyHighlight = false;
                AutopsyToolsLogic.Instance.RemoveHighlightAllButtons();
                _highlightReactiveTimer = -1f;
            }
            else if (_currentTool != AutopsyTools.Max && _showingBodyHighlight)
            {
                _highlightActiveTimer = highlightActiveTime;
                _activeHighlight = false;
                _showingBodyHighlight = false;
                WoundsHelperLogic.Instance.DeactivateAllHelpers();
                _highlightReactiveTimer = -1f;
            }
        }

        return true;
    }

    protected bool CanGetHint()
    {
        return true;
    }
}
