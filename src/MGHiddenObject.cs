/*
 * Runs a hidden-object minigame. Initialize filters, shuffles and orders the scene's objects, then
 * feeds them through a stack into a list of at most four objects sought at a time. The step index,
 * replay state, per-step restrictions, show probabilities and an optional RCG config decide which
 * objects take part, and excluded objects are hidden. Tapping a sought object plays its find
 * animation, frees its HUD slot and refills from the stack. Relevant and corpse clues pause the
 * game and show a clue window before the end check. When the stack and the list are both empty,
 * achievement progress is added and the block completes after a delay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NarrativesSystem;
using SceneManagement;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using AssetBundles;

public class MGHiddenObject : MonoBehaviour, MGInitializable
{
    /// <summary>
    /// This is the number of objects sought at once, matching the refill target in
    /// UpdateCurrentHiddenObjects.
    /// </summary>
    private const int c_hiddenObjectsToDisplay = 4;
    /// <summary>
    /// This counts objects found, and is added to achievement progress when the game ends.
    /// </summary>
    private int _foundHOCounter = 0;
    
    [SerializeField]
    private TouchEventForwarder _backgroundPresenter;
    [SerializeField]
    private HiddenObjectHUD _hiddenObjectPresenter;

    [SerializeField]
    private List<HOClickableSprite> _sceneHiddenObjects = new List<HOClickableSprite>();
    [SerializeField]
    private int _maxHiddenObjects = 6;

    /// <summary>
    /// This stack is filled from the reversed final list, so objects are popped in the list's
    /// original front-to-back order.
    /// </summary>
    private Stack<HOClickableSprite> _remainingHiddenObjects = new Stack<HOClickableSprite>();
    private List<HOClickableSprite> _currentHiddenObjects = new List<HOClickableSprite>();

    private Canvas _canvas;

    [NonSerialized]
    public HiddenObjectCameraController _cameraController;

    private MinigameSceneController _minigameSceneController;

    [SerializeField]
    private RectTransform _hiddenObjectParent;

    [SerializeField]
    private bool _isInitialRun = false;

    /// <summary>
    /// This stays -1 until SelectProperHiddenObjects reads the model's current step.
    /// </summary>
    private int _stepIndex = -1;

    /// <summary>
    /// A non-empty list means an RCG config chose the relevant clues, and ManageRelevantClues then
    /// ignores the step index.
    /// </summary>
    private List<HOClickableSprite> forcedRCGRelevantClues = new List<HOClickableSprite>();

    public void Initialize()
    {
        MinigameSceneController minigameSceneController = SceneTransitionManager.Instance.CurrentSceneController as MinigameSceneController;

        if(minigameSceneController != null)
        {
            if(minigameSceneController.MinigameModel != null && minigameSceneController.MinigameModel.MinigameConfig is RCGHiddenObjectConfig)
            {
                // RCG injection runs before the count override and filtering, so forced clues are
                // flagged before any selection.
                InjectRCG(minigameSceneController.MinigameModel.MinigameConfig);
            }
        }

        var maxAmountOverride = GetComponent<HOMaxAmountOverride>();
        if (maxAmountOverride != null)
        {
            _maxHiddenObjects = maxAmountOverride.GetOverrideValue();
        }
        
        // With fewer scene objects than the maximum, Initialize stops here. The camera, HUD, input
        // callbacks and listeners are then never set up.
        if (_sceneHiddenObjects.Count < _maxHiddenObjects)
        {
            return;
        }

        _canvas = GetComponent<Canvas>();
        _cameraController = _canvas.worldCamera.GetComponent<HiddenObjectCameraController>();
        // The MGController resume listener registered below sets ZoomActive back to true.
        _cameraController.ZoomActive = false; // Set true to activate scene zoom
        _minigameSceneController = SceneTransitionManager.Instance.CurrentSceneController as MinigameSceneController;

        Image[] tmpArray = _hiddenObjectParent.GetComponentsInChildren<Image>(true);
        for (int i = 0; i < tmpArray.Length; ++i)
        {
            // This disables raycasts on every Image under the objects' parent, including inactive
            // ones, so those images do not catch pointer events.
            tmpArray[i].raycastTarget = false;
        }

        if (_backgroundPresenter != null)
        {
            // Background taps are routed to OnBackgroundPressed, which reports a wrong action.
            _backgroundPresenter.Initialize(OnBackgroundPressed);
            Image backgroundImage = _backgroundPresenter.GetComponent<Image>();
            if (backgroundImage != null)
            {
                backgroundImage.raycastTarget = true;
            }
        }

        _hiddenObjectPresenter.Initialize(_minigameSceneController, this);

        foreach (var hiddenObject in _sceneHiddenObjects)
        {
            // Every object, selected or not, starts disabled. Only objects moved into the sought
            // list are shown later.
            hiddenObject.Initialize(OnHiddenObjectCluePressed);
            // set hidden object invisible|uninteractive at the start.
            hiddenObject.Disable();
        }

        // The shuffle runs before selection, so filtering keeps the random order. Selection then
        // places relevant clues ahead of the others, and on a first run the corpse clue at the
        // very front.
        ListUtilities.Shuffle(ref _sceneHiddenObjects);
        SelectProperHiddenObjects();
        // Takes at most _maxHiddenObjects objects; filtering may have left fewer, since the earlier
        // count check ran before filtering.
        _sceneHiddenObjects = _sceneHiddenObjects.GetRange(0, Math.Min(_maxHiddenObjects, _sceneHiddenObjects.Count));
        // Reversing makes the stack pop the front item first. For example, [corpse, A, B] reversed
        // to [B, A, corpse] is pushed so that corpse is on top.
        _sceneHiddenObjects.Reverse();
        _foundHOCounter = 0;


        foreach (var clue in _sceneHiddenObjects)
        {
            _remainingHiddenObjects.Push(clue);
        }
        // This takes up to four objects from the stack for the first display.
        UpdateCurrentHiddenObjects();

        HUDManager.Instance.PauseListener += () => _hiddenObjectPresenter.HideContainer();
        HUDManager.Instance.ResumeListener += () => _hiddenObjectPresenter.DisplayContainer();

        MGController.Instance.PauseListener += () =>
        {
            _cameraController.ZoomActive = false;
            _cameraController.MoveActive = false;
        };
        MGController.Instance.ResumeListener += () =>
        {
            _cameraController.ZoomActive = true;
            _cameraController.MoveActive = true;
        };
    }

    private void InjectRCG(MinigameSceneModel.RCGMinigameConfig config)
    {
        RCGHiddenObjectConfig RCGHOConfig = config as RCGHiddenObjectConfig;
        foreach (int i in RCGHOConfig.elementsIndexes)
        {
            // Indexes refer to the serialized list order before the shuffle. An index outside the
            // list throws.
            _sceneHiddenObjects[i].IsRelevantClue = true;
            forcedRCGRelevantClues.Add(_sceneHiddenObjects[i]);
        }
    }

    public void ForceZoom(float percent)
    {
        _cameraController.ForceZoom(percent);
    }

    /// <summary>
    /// Select List to show based on the step number;
    /// </summary>
    public void SelectProperHiddenObjects()
    {
        // This needs the scene controller that Initialize assigns, so Initialize must run first.
        _stepIndex = _minigameSceneController.MinigameModel.CurrentStepIndex;
        
        ManageRelevantClues(_stepIndex);
        // Relevant-clue selection runs before restrictions, so restrictions and probabilities
        // apply to the already reduced list.
        ManageRestrictions(_stepIndex);

        // A replay removes the corpse clue. A first run moves it to the front, so it is sought
        // first.
        _isInitialRun = !_minigameSceneController.MinigameModel.IsReplay;

        if (_isInitialRun)
        {
            int corpseIndex = _sceneHiddenObjects.FindIndex(x => x.IsCorpseClue);

            if (corpseIndex >= 0)
            {
                ListUtilities.MoveItemAtIndexToFront(ref _sceneHiddenObjects, corpseIndex);
            }
        }
        else
        {
            RemoveCorpse();
        }
    }
    
    /// <summary>
    /// Setups the proper relevant clues given the step index.
    /// for example:
    ///     HO0 -> only showed in step 0. none object on the others steps.
    ///     HO1-3 -> only showed in step 1. Only showed when the clue tab shows. None object on the others steps.
    ///     HO4-5 -> only showed on step 2. Only showed at the end of the HO sequence. When the user ends, the button can be triggered
    /// </summary>
    /// <param name="currentStepIndex"></param>
    private void ManageRelevantClues(int currentStepIndex)
    {
        // Without RCG clues, the step index decides which relevant clues stay.
        if (forcedRCGRelevantClues.Count <= 0)
        {
            // Hide the relevant clues that belong to other steps
            var relevantClues = _sceneHiddenObjects.Where(x => x.IsRelevantClue && x.RelevantStepIndex != currentStepIndex).ToList();
            foreach (var clue in relevantClues)
            {
                clue.Hide();
            }

            if (currentStepIndex >= 0)
            {
                // For step 1, the list becomes the step-1 relevant clues followed by all
                // non-relevant objects, each group in shuffled order.
                var onlyRelevantClues = _sceneHiddenObjects.Where(x => x.IsRelevantClue && x.RelevantStepIndex == currentStepIndex).ToList();
                var hiddenObjectsNoRelevantClues = _sceneHiddenObjects.Where(x => !x.IsRelevantClue).ToList();
                onlyRelevantClues.AddRange(hiddenObjectsNoRelevantClues);


                _sceneHiddenObjects = onlyRelevantClues;
            }
            else
            {
                // A negative step keeps only non-relevant objects; every relevant clue was already
                // hidden above.
                _sceneHiddenObjects = _sceneHiddenObjects.Where(x => !x.IsRelevantClue).ToList();
            }
        }
        else
        {
            // With RCG clues, every flagged relevant clue is kept regardless of step, and placed
            // ahead of the non-relevant objects.
            var onlyRelevantClues = _sceneHiddenObjects.Where(x => x.IsRelevantClue).ToList();
            var hiddenObjectsNoRelevantClues = _sceneHiddenObjects.Where(x => !x.IsRelevantClue).ToList();
            onlyRelevantClues.AddRange(hiddenObjectsNoRelevantClues);


            _sceneHiddenObjects = onlyRelevantClues;
        }
        
    }

    /// <summary>
    /// Setup all the restrictions on the current step.
    /// </summary>
    /// <param name="currentStepIndex"></param>
    private void ManageRestrictions(int currentStepIndex)
    {
        // These are the objects with a restriction entry for this step.
        var activeRestrictions = _sceneHiddenObjects.Where(x => x.RestrictHO && x.Restrictions.Any(y => y.step == currentStepIndex)).ToList();
        // Check the restriction in the current step, and apply the specific restricion, EG: dont show.
        foreach (var restrictedHOInCurrentStep in activeRestrictions)
        {
            // If several entries match the step, only the first is applied.
            var restriction = restrictedHOInCurrentStep.Restrictions.First(y => y.step == currentStepIndex);
            
            if (restriction.dontShow)
            {
                restrictedHOInCurrentStep.Hide();
            }
        }
        // Remove the restricted display of HO that not suit the current step situation
        _sceneHiddenObjects.RemoveAll(x => x.RestrictHO && x.Restrictions.Any(y => y.step == currentStepIndex));

        // Remove the restricted display of HO that not suit the current step because of some probability
        var probabilityRestrictions = _sceneHiddenObjects.Where(x => x.RestrictHO && UnityEngine.Random.Range(0f, 1f) > x.ProbabilityOfShowing).ToList();
        foreach (var probabilityClue in probabilityRestrictions)
        {
            probabilityClue.Hide();
            _sceneHiddenObjects.Remove(probabilityClue);
        }
    }

    /// <summary>
    /// Will be in charge of the corpse object
    /// </summary>
    private void RemoveCorpse()
    {
        // Corpse clues are hidden in the scene before being dropped from the list.
        foreach (var hiddenObject in _sceneHiddenObjects)
        {
            if (hiddenObject.IsCorpseClue)
            {
                hiddenObject.Hide();
            }
        }

        // set the config in hidden object list
        _sceneHiddenObjects = _sceneHiddenObjects.Where(x => !x.IsCorpseClue).ToList();
    }

    private void UpdateCurrentHiddenObjects()
    {
        // Calculate the amount of new displayed hidden objects
        var numberOfObjectsToRetrieve = c_hiddenObjectsToDisplay - _currentHiddenObjects.Count;
        for (int i = 0; i < numberOfObjectsToRetrieve && _remainingHiddenObjects.Count > 0; i++)
        {
            _currentHiddenObjects.Add(_remainingHiddenObjects.Pop());
            // An object becomes visible only when it enters the sought list.
            _currentHiddenObjects[_currentHiddenObjects.Count - 1].Show();
        }

        _hiddenObjectPresenter.UpdateHiddenObjectPresentation(_currentHiddenObjects);
    }
    
    /// <summary>
    /// Registers the player action in a block where noting touchable is registered.
    /// </summary>
    public void OnBackgroundPressed(PointerEventData eventData)
    {
        // Taps are ignored while the camera moves or zooms, while input is zooming, or while the
        // timer is stopped.
        if (_cameraController.IsCameraBusy
            || InputSystem.InputManager.Instance.IsZooming
            || MGController.Instance.isTimerStopped())
        {
            return;
        }
        
        HUDManager.Instance.OnWrongAction(eventData.pressPosition);
    }

    /// <summary>
    /// Callback for the player clue clues in each clue separately
    /// </summary>
    private void OnHiddenObjectCluePressed(HOClickableSprite clue)
    {
        // The same busy checks as background taps apply, so taps during camera motion or a stopped
        // timer do nothing.
        if (MGController.Instance.isTimerStopped()
            || _cameraController.IsCameraBusy
            || InputSystem.InputManager.Instance.IsZooming)
        {
            return;
        }
        
        // Matching uses ThumbnailSprite, so the tapped object counts when any sought object shares
        // its thumbnail.
        var selectedClue = _currentHiddenObjects.FirstOrDefault(x => x.ThumbnailSprite == clue.ThumbnailSprite);
        if (selectedClue == null)
        {
            return;
        }

        if (selectedClue.IsRelevantClue || selectedClue.IsCorpseClue)
        {
            // Relevant and corpse clues pause the game before their animation. The clue window
            // resumes it when closed.
            MGController.Instance.RequestPauseGame();
        }

        // The object leaves the sought list at once, so a repeat tap during the animation no
        // longer matches it.
        _currentHiddenObjects.Remove(selectedClue);
        _foundHOCounter++;
        

        clue.ExecuteFindAnimation(() =>
        {
            HUDManager.Instance.OnRightAction(RectTransformUtility.WorldToScreenPoint(_canvas.worldCamera, clue.GetInteractiveTransform().position), 0f, true);
            _hiddenObjectPresenter.RemoveHiddenObject(selectedClue);
            clue.Hide();

            // The list is refilled before the end check, so it is empty only once the stack is
            // drained.
            UpdateCurrentHiddenObjects();

            if (selectedClue.IsRelevantClue || selectedClue.IsCorpseClue)
            {
                _hiddenObjectPresenter.HideContainer();
                // The end check runs only after the player closes the clue window.
                _hiddenObjectPresenter.DisplayRelevantClue(selectedClue, CheckMinigameEnd);

            }
            else
            {
                FTUEManager.Instance.ExtraEnableEvent();

                CheckMinigameEnd();
            }
        });
    }

    private void CheckMinigameEnd()
    {
        // The game ends only when nothing is left either to pop or to seek.
        if (_remainingHiddenObjects.Count <= 0 && _currentHiddenObjects.Count <= 0)
        {
            MGController.Instance.RequestPauseGame();

            AchievementsManager.Instance.AddProgress(EAchievements.Ach_EagleEye, _foundHOCounter);
            if (NarrativesManager.Instance.IsShowingNarrative())
            {
                NarrativesManager.Instance.FinishNarrative();
            }
            // Block completion waits 1.85 seconds of scaled time.
            StartCoroutine(DelayedEnd(1.85f));
        }
        else
        {
            // The HUD container is shown again here, after the relevant-clue path hid it.
            _hiddenObjectPresenter.DisplayContainer();
        }
    }

    private IEnumerator DelayedEnd(float time)
    {
        yield return new WaitForSeconds(time);

        MGController.Instance.MinigameBlockCompleted();
    }
    
    public HOClickableSprite GetRandomHiddenObjectFromCurrentList()
    {
        HOClickableSprite rndObject = null;

        if (_currentHiddenObjects.Count > 0)
        {
            // The integer Random.Range excludes its upper bound, so every index is valid. The
            // method returns null when nothing is being sought.
            rndObject = _currentHiddenObjects[UnityEngine.Random.Range(0, _currentHiddenObjects.Count)];
        }

        return rndObject;
    }

    /// <summary>
    /// An RCG config carrying a scene index, indexes into the serialized hidden-object list (used
    /// by InjectRCG) and an archive id.
    /// </summary>
    public class RCGHiddenObjectConfig : MinigameSceneModel.RCGMinigameConfig
    {
        public SceneManagement.SceneIndexEnum sceneIndex;
        public List<int> elementsIndexes;
        public string archiveVersionId;

        public RCGHiddenObjectConfig(MinigameSceneModel.RCGMinigameConfig config) : base(config)
        {
        }

        public override void RegisterAssetDownload()
        {
            // The asset bundle to download is named by the scene enum's name.
            string sceneBundleIndex = sceneIndex.ToString();
            AssetBundleManager.RegisterAssetBundleDownload(sceneBundleIndex, true);
        }
    }
}
