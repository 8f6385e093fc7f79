/*
 * Runs a 3D inspect minigame. Dragging rotates the object around two axis transforms, pinching
 * changes both cameras' field of view, and tapping a shining point plays it. Inspect states group
 * step points and renderers, and the current state decides which points are shown and which
 * renderers get the lower render queue. Start may filter steps by an RCG pattern, gives each point
 * the camera, sets interactivity, and only then initializes the HUD, which reads inspectStates. A
 * tap goes through onRelease to PressOnElement, which records the point, may switch state,
 * refreshes the HUD, checks for the end and starts a delayed completion; the hint and FTUE regions
 * reuse these paths.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AssetBundles;
using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;

public class MGInteractivePuzzle : InputSystem.ZoomInputListener
{
    /// <summary>
    /// RCG Inspect Config
    /// </summary>
    public class RCGInspectConfig : MinigameSceneModel.RCGMinigameConfig
    {
        /// <summary>
        /// Index of pattern set for minigame
        /// </summary>
        public int patternIndex;

        /// <summary>
        /// Scene index to download
        /// </summary>
        public SceneManagement.SceneIndexEnum sceneIndex;

        public RCGInspectConfig(MinigameSceneModel.RCGMinigameConfig config) : base(config) {}
        
        /// <summary>
        /// Download Method for Minigame RCG
        /// </summary>
        public override void RegisterAssetDownload()
        {
            // The enum name is used directly as the bundle id, so every scene enum name must match
            // a bundle name.
            var bundleId = sceneIndex.ToString();
            AssetBundleManager.RegisterAssetBundleDownload(bundleId, true);
        }
    }
    
    /// <summary>
    /// Because this is a struct, changes must go through inspectStates[i]; changing a local copy
    /// such as "var state = inspectStates[i]" leaves the array untouched. The NonSerialized fields
    /// start at their defaults every load.
    /// </summary>
    [Serializable]
    public struct InspectState
    {
        public string titleKey;
        public List<PuzzleStepConfig> StepPoints;
        public List<Renderer> meshRenderers;
        
        /// <summary>
        /// Incremented in PressOnElement once for each entry in this state whose GameObject matches
        /// a played point.
        /// </summary>
        [NonSerialized]
        public int foundSteps;
        /// <summary>
        /// State 0 is Discovered at Start and every other state starts Undiscovered; a state
        /// becomes Discovered whenever it becomes current.
        /// </summary>
        [NonSerialized]
        public State StepState;

        public enum State
        {
            Undiscovered,
            Discovered
        }
    }

    /// <summary>
    /// Looked up among children, including inactive ones, in Start. It holds the "State N" bools
    /// and one trigger per step name.
    /// </summary>
    private Animator _animator;

    /// <summary>
    /// The vertical axis only ever receives an X rotation and the horizontal axis only a Y
    /// rotation, both rebuilt from the stored angles below.
    /// </summary>
    [Header("Rotation")] 
    
    [SerializeField]
    private Transform _horizontalAxis;
    [SerializeField]
    private Transform _verticalAxis;
    /// <summary>
    /// Stored angles in degrees. Y is kept in [0,360), while X can go negative because C# % keeps
    /// the sign.
    /// </summary>
    private float _currentRotationX;
    private float _currentRotationY;
    
    /// <summary>
    /// Last finger position seen and the position at press. Their distance on release decides
    /// whether the gesture was a tap or a drag.
    /// </summary>
    private Vector2 _oldInputPos;
    private Vector2 _onPressInputPos;

    /// <summary>
    /// Hint turn tween. While it plays, press, drag and tap input are ignored.
    /// </summary>
    private Sequence _rotateSequence;
    
    [Header("Zoom")]
    
    [SerializeField] private Camera _coreCamera;
    /// <summary>
    /// Both values are written straight into Camera.fieldOfView: _maxDistance at zoom 0 and
    /// _minDistance at zoom 1.
    /// </summary>
    [SerializeField] private Camera _vfxCamera;
    [SerializeField] private float _maxDistance;
    [SerializeField] private float _minDistance;
    /// <summary>
    /// Normalized zoom, kept in 0..1 by Clamp01.
    /// </summary>
    private float currentNormZoom;
    
    [Header("States")]
    
    public InspectState[] inspectStates;
    /// <summary>
    /// Also set from PuzzleState by casting, so State0..State3 must line up with indices 0..3 of
    /// inspectStates.
    /// </summary>
    private int _currentInspectStateIndex;
    private bool isGameFinished;
    /// <summary>
    /// Renderers of the current state, or shared with it, get the lower queue; all others get the
    /// higher one, so they draw after the current state's renderers.
    /// </summary>
    private const int _minRenderQueue = 3000;
    private const int _maxRenderQueue = 3001;
    
    /// <summary>
    /// Height of the screen
    /// </summary>
    private float _sceneHeight;

    [Header("RCG Patterns")]
    [SerializeField]
    public List<StepPattern> possiblePatterns;
    /// <summary>
    /// Raised only for taps that pass the checks in onRelease; FtuePress does not raise it.
    /// </summary>
    public Action<PuzzleInteractivePoint> OnElementPressed;
    
    [Header("Zoom FTUE")]
    [SerializeField] private FTUE3DInspectCameraController FTUE3DInspectZoomTutorial;
    
    [Header("Gameplay")]
    
    List<PuzzleInteractivePoint> _playedPointsList = new List<PuzzleInteractivePoint>();
    
    [SerializeField]
    private float _rotationSpeedHorizontal = 0.8f;
    [SerializeField]
    private float _rotationSpeedVertical = 0.8f;
    [SerializeField, Range(0f, 360f)]
    private float _horizontalClamp = 360f;
    [SerializeField, Range(0f, 360f)]
    private float _verticalClamp = 360f;
    /// <summary>
    /// A fraction of screen height and not serialized. The default of 0.2 means that on a 1000 px
    /// tall screen a move of 200 px or more counts as a drag.
    /// </summary>
    private float _dragThreshold = 0.2f;
    [SerializeField]
    private float _zoomSpeed = 2f;

    public float CurrentZoom => currentNormZoom;
    
    /// <summary>
    /// Points that belong to no state. They are always considered for hints and validity, and are
    /// deactivated once played.
    /// </summary>
    public List<PuzzleStepConfig> outOfStatePoints = new List<PuzzleStepConfig>();
    
    /// <summary>
    /// Current FTUE step, -1 when the FTUE is not active.
    /// While a step is active the camera zoom is blocked
    /// </summary>
    private int _ftueState = -1;
    /// <summary>
    /// Set at each press. It is -1 when the Y angle lies strictly between 90 and 270, otherwise 1,
    /// and it multiplies the vertical drag.
    /// </summary>
    private float _rotationDirection = 1f;

    /// <summary>
    /// The order matters. InjectRCG must prune StepPoints before the points are initialized, the
    /// points need their camera before ManageInteractivePoints evaluates them, and the HUD must
    /// come last because it reads the final states.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        // Cached once and used to normalize finger deltas, so later resolution changes are not
        // picked up.
        _sceneHeight = Screen.height;
        // Fetch current rotations
        _currentRotationX = _verticalAxis.localRotation.eulerAngles.x;
        _currentRotationY = _horizontalAxis.localRotation.eulerAngles.y;
        
        var sceneController = SceneManagement.SceneTransitionManager.Instance.CurrentSceneController as MinigameSceneController;
        // The RCG path is taken only when the current scene controller's minigame config is an
        // RCGInspectConfig.
        if(sceneController != null && sceneController.MinigameModel != null && sceneController.MinigameModel.MinigameConfig is RCGInspectConfig)
        {
            InjectRCG(sceneController.MinigameModel.MinigameConfig);
        }
        
        _animator = GetComponentInChildren<Animator>(true);

        // Assumes at least one state; an empty array throws here. _currentInspectStateIndex
        // defaults to 0, so state 0 is also the starting state.
        inspectStates[0].StepState = InspectState.State.Discovered;
        
        // Make Materials instances for the sculpture parts, not doing this leads to strange behaviours
        for (var i = 1; i < inspectStates.Length; i++)
        {
            inspectStates[i].StepState = InspectState.State.Undiscovered;
            
            var meshRenderers = inspectStates[i].meshRenderers;

            foreach (var meshRenderer in meshRenderers)
            {
                for (int j = 0; j < meshRenderer.materials.Length; j++)
                {
                    meshRenderer.materials[j] = Instantiate(meshRenderer.materials[j]);
                }
            }
        }
        
        foreach (var inspectState in inspectStates)
        {
            foreach (var step in inspectState.StepPoints)
            {
                // Each point stores the core camera for its angle and occlusion checks.
                // ManageInteractivePoints below triggers those checks, so this must run first.
                step.elementTriggered.Init(_coreCamera);
            }
        }
        foreach (var puzzleStepConfig in outOfStatePoints)
        {
            puzzleStepConfig.elementTriggered.Init(_coreCamera);
        }
        
        ManageInteractivePoints();
        Singleton<InspectHUDManager>.Instance.Init(this);

        if (FTUE3DInspectZoomTutorial != null)
        {
            FTUE3DInspectZoomTutorial.Init(this, _coreCamera);
        }
    }

    /// <summary>
    /// Keeps only the steps whose point GameObject is listed in the chosen pattern and hides the
    /// mesh object of every other step. For example, a state with 5 steps and 3 of them in the
    /// pattern ends with 3 StepPoints and 2 hidden meshes. patternIndex must be a valid index into
    /// possiblePatterns, and outOfStatePoints are not filtered.
    /// </summary>
    private void InjectRCG(MinigameSceneModel.RCGMinigameConfig config)
    {
        var rcg = config as RCGInspectConfig;

        var stepPattern = possiblePatterns[rcg.patternIndex];
        
        for (var i = 0; i < inspectStates.Length; i++)
        {
            var state = inspectStates[i];
            var newStepList = new List<PuzzleStepConfig>();

            foreach (var step in state.StepPoints)
            {
                if (!stepPattern.possiblePattern.Contains(step.elementTriggered.gameObject))
                {
                    step.elementTriggered.MeshRenderer.gameObject.SetActive(false);
                }
                else
                {
                    newStepList.Add(step);
                }
            }
            
            // The new list is written back through the array, because state is a struct copy.
            inspectStates[i].StepPoints = newStepList;
        }
    }

    #region Inputs

    /// <summary>
    /// Ignored while the minigame timer is stopped or a hint turn is playing. Otherwise it records
    /// both start positions used by onPressing and onRelease.
    /// </summary>
    protected override void onPress(Vector2 fingerPos)
    {
        if (Singleton<MGController>.Instance.isTimerStopped())
        {
            return;
        }

        if (_rotateSequence != null && _rotateSequence.IsPlaying())
        {
            return;
        }
        
        _oldInputPos = fingerPos;
        _onPressInputPos = fingerPos;

        _rotationDirection = 1f;
        // For example, Y = 180 gives -1, while Y = 90 or Y = 270 gives 1.
        if (_currentRotationY > 90f && _currentRotationY < 270f)
        {
            _rotationDirection = -1f;
        }
    }

    /// <summary>
    /// Converts the pixel delta into a fraction of screen height and multiplies it by speed × 360
    /// degrees. For example, with speed 0.8, height 1000 and a 100 px move to the right: 0.1 × 288
    /// = 28.8 degrees subtracted from Y.
    /// </summary>
    protected override void onPressing(Vector2 fingerPos)
    {
        if (Singleton<MGController>.Instance.isTimerStopped())
        {
            return;
        }

        if (_rotateSequence != null && _rotateSequence.IsPlaying())
        {
            return;
        }
        
        var calcFingerPos = fingerPos - _oldInputPos;
        
        _oldInputPos = fingerPos;
        
        Vector2 deltaPosition = calcFingerPos / _sceneHeight;
        
        var variableRotationSpeedH = _rotationSpeedHorizontal * 360;
        var variableRotationSpeedV = _rotationSpeedVertical * 360;
        
        _currentRotationY = (_currentRotationY + variableRotationSpeedH * -deltaPosition.x) % 360;
        // Wraps negative results into range. For example, -10 % 360 is -10, and (-10 + 360) % 360
        // gives 350.
        _currentRotationY = (_currentRotationY + 360f ) % 360f;
        
        _currentRotationX = (_currentRotationX + variableRotationSpeedV * _rotationDirection * deltaPosition.y) % 360;
        // With the default clamp of 360, this has no effect on values already reduced by % 360.
        _currentRotationX = Mathf.Clamp(_currentRotationX,-_verticalClamp,_verticalClamp);
        
        _currentRotationY = Mathf.Clamp(_currentRotationY,-_horizontalClamp,_horizontalClamp);
        
        // The rotations are rebuilt from the stored angles instead of accumulated on the
        // transforms, so the stored angles stay the single source of truth.
        _verticalAxis.localRotation = Quaternion.Euler(_currentRotationX, 0f,0f);
        _horizontalAxis.localRotation = Quaternion.Euler(0f ,_currentRotationY, 0f);
    }
    
    protected override void onRelease()
    {
        if (Singleton<MGController>.Instance.isTimerStopped())
        {
            return;
        }

        // A tap only counts when the finger moved less than _dragThreshold (as a fraction of the
        // screen height) between press and release; any larger move is treated as a rotation drag.
        if(isGameFinished || (Vector3.Distance(_oldInputPos, _onPressInputPos) / _sceneHeight >= _dragThreshold) ||  _rotateSequence != null && _rotateSequence.IsPlaying())
        {
            return;
        }
        
        // onRelease receives no position, so it uses the last position recorded by onPress or
        // onPressing.
        var ray = _coreCamera.ScreenPointToRay(_oldInputPos);

        if (Physics.Raycast(ray, out var raycastHit))
        {
            var parent = raycastHit.collider.GetComponentInParent<PuzzleInteractivePoint>();
            // IsShineActive already covers active state, angle and occlusion, so a point is
            // tappable only while its shine is visible.
            if(parent != null && StepMeetsRequirements(parent) && parent.IsShineActive)
            {
                PressOnElement(parent);
                
                if(OnElementPressed != null)
                {
                    OnElementPressed(parent);
                }
            }
            // Runs after any raycast hit, even one that is not a point, but not when the ray hits
            // nothing.
            ManageInteractivePoints();
        }
    }

    /// <summary>
    /// Plays the point, records it as played, updates found-step counts, may switch state, updates
    /// the HUD and FTUE, and checks whether every step has been played.
    /// </summary>
    private void PressOnElement(PuzzleInteractivePoint element)
    {
        // Evaluated before this point is recorded, so it reflects only the points played earlier.
        var canRaiseElementPress = StepMeetsGatekeeperRequirements(element);
        
        // PlayPoint's result is ignored here. The callback clears every animator parameter just
        // before the step trigger, and it runs only when the point plays an animation.
        element.PlayPoint(_animator, () =>
        {
            DisableAllOtherFlags(_animator);
        });

        // Only the current state's steps are searched, and they are matched by stepName. For each
        // match, every state listing the same GameObject gets a foundSteps increment; a point
        // shared by states 0 and 2 raises both counters.
        var state = inspectStates[_currentInspectStateIndex];
        
        foreach (var step in state.StepPoints)
        {
            if (step.elementTriggered.stepName == element.stepName)
            {
                _playedPointsList.Add(step.elementTriggered);
                
                step.elementTriggered.MarkAsExecuted();

                for (var j = 0; j < inspectStates.Length; j++)
                {
                    foreach (var stepPoint in inspectStates[j].StepPoints)
                    {
                        if (stepPoint.elementTriggered.gameObject ==
                            step.elementTriggered.gameObject)
                        {
                            inspectStates[j].foundSteps++;
                        }
                    }
                }
            }
        }
        
        // Out-of-state points with the same stepName are recorded as well.
        foreach (var step in outOfStatePoints)
        {
            if (step.elementTriggered.stepName == element.stepName)
            {
                _playedPointsList.Add(step.elementTriggered);
                
                step.elementTriggered.MarkAsExecuted();
            }
        }

        // Converts the point's world position to screen space so the HUD can show its feedback at
        // the point.
        var screenPos = _coreCamera.WorldToScreenPoint(element.transform.position);
        Singleton<HUDManager>.Instance.OnRightAction(screenPos, 0f, true);

        // A switch happens only if all gatekeepers were played before this press and the point
        // names a state; the enum value is used directly as the array index.
        if (canRaiseElementPress && element.StateToChange != PuzzleInteractivePoint.PuzzleState.None)
        {
            _currentInspectStateIndex = (int)element.StateToChange;
            inspectStates[_currentInspectStateIndex].StepState = InspectState.State.Discovered;

            // Each case sets the matching "State N" bool; the parameter names must exist in the
            // animator.
            switch (element.StateToChange)
            {
                case PuzzleInteractivePoint.PuzzleState.State0:
                    _animator.SetBool("State 0", true);
                    break;
                case PuzzleInteractivePoint.PuzzleState.State1:
                    _animator.SetBool("State 1", true);
                    break;
                case PuzzleInteractivePoint.PuzzleState.State2:
                    _animator.SetBool("State 2", true);
                    break;
                case PuzzleInteractivePoint.PuzzleState.State3:
                    _animator.SetBool("State 3", true);
                    break;
            }
            
            // Marks the HUD element of the new state.
            Singleton<InspectHUDManager>.Instance.ChangeToState(_currentInspectStateIndex);
        }

        Singleton<InspectHUDManager>.Instance.Refresh();

        CheckForFTUEProgress();

        // Once finished, later taps and ChangeToState calls are ignored and every HUD element is
        // disabled.
        var gameEnded = HasGameEnded();
        if (gameEnded)
        {
            isGameFinished = true;
            Singleton<InspectHUDManager>.Instance.DisableAllButtons();
        }

        // The string overload is needed so that StopCoroutine by name can find it. Each press
        // cancels the previous pending completion, so only the latest press's delay runs.
        StopCoroutine("DelayedOnComplete");
        StartCoroutine("DelayedOnComplete", element.TimeToFinishAnimation);
    }

    /// <summary>
    /// Determines if the game has ended, which happens when all points have been played
    /// </summary>
    /// <returns></returns>
    private bool HasGameEnded()
    {
        // Returns true when every StepPoints entry of every state is in _playedPointsList;
        // outOfStatePoints are not considered. With no states or only empty step lists, it returns
        // true.
        var gameEnded = true;
        foreach (var step in inspectStates)
        {
            if (step.StepPoints.Any(stepConfig => !_playedPointsList.Contains(stepConfig.elementTriggered)))
            {
                gameEnded = false;
                break;
            }
        }
        
        return gameEnded;
    }
    /// <summary>
    /// Triggers the completition of the current mini-game
    /// </summary>
    /// <returns></returns>
    IEnumerator DelayedOnComplete(float timeToFinishAnimation)
    {
        // The game is paused immediately, and the block is reported complete only after the
        // point's animation time has passed.
        var gameEnded = HasGameEnded();
        
        if (gameEnded)
        {
            Singleton<MGController>.Instance.RequestPauseGame();
        }
        
        yield return new WaitForSeconds(timeToFinishAnimation);
        
        if (gameEnded)
        {
            Singleton<MGController>.Instance.MinigameBlockCompleted();
        }
    }

    /// <summary>
    /// Does nothing after the game has finished or when the index is already current. The index is
    /// not range-checked, and the bool name "State {index}" must exist in the animator.
    /// </summary>
    public void ChangeToState(int stateIndex)
    {
        if (isGameFinished)
        {
            return;
        }

        if (stateIndex == _currentInspectStateIndex)
        {
            return;
        }
        
        DisableAllOtherFlags(_animator);
        _animator.SetBool($"State {stateIndex}", true);

        _currentInspectStateIndex = stateIndex;
        inspectStates[_currentInspectStateIndex].StepState = InspectState.State.Discovered;

        Singleton<InspectHUDManager>.Instance.Refresh();
        
        ManageInteractivePoints();
    }

    /// <summary>
    /// A point's GameObject stays active when it is in the current state, whether listed there
    /// directly or also listed in another state. All other points are deactivated along with their
    /// colliders. For example, with state 1 current, a state 0 point that is also listed in state 1
    /// stays active. The setActive and setMaterial flags mean "hide" and "push back," which is why
    /// they are negated or mapped to the higher queue.
    /// </summary>
    protected void RefreshStepsInteractivity()
    {
        for (var i = 0; i < inspectStates.Length; i++)
        {
            var inspectState = inspectStates[i];
            
            foreach (var col in inspectState.StepPoints)
            {
                var setActive = true;
                if (i == _currentInspectStateIndex)
                {
                    setActive = false;
                }
                else if (inspectStates[_currentInspectStateIndex].StepPoints.Any(x => x.elementTriggered == col.elementTriggered))
                {
                    setActive = false;
                }

                col.elementTriggered.gameObject.SetActive(!setActive);
                
                foreach (var objCollider in col.colliders)
                {
                    objCollider.gameObject.SetActive(!setActive);
                }
            }
            
            foreach (var meshRenderer in inspectState.meshRenderers)
            {
                var setMaterial = true;
                if (i == _currentInspectStateIndex)
                {
                    setMaterial = false;
                }
                else if (inspectStates[_currentInspectStateIndex].meshRenderers.Contains(meshRenderer))
                {
                    setMaterial = false;
                }

                foreach (var meshRendererMaterial in meshRenderer.materials)
                {
                    // Renderers of the current state, or shared with it, get _minRenderQueue;
                    // others get _maxRenderQueue.
                    meshRendererMaterial.renderQueue = setMaterial ? _maxRenderQueue : _minRenderQueue;
                }
            }
        }
    }

    /// <summary>
    /// The order matters. Each point's tap and shine state is set first, then points outside the
    /// current state are deactivated, and finally played out-of-state points are hidden. A
    /// deactivated point's Update stops running.
    /// </summary>
    protected void ManageInteractivePoints()
    {
        foreach (var step in inspectStates)
        {
            foreach (var stepConfig in step.StepPoints)
            {
                var stepCanBePlayed = StepMeetsRequirements(stepConfig.elementTriggered);
                stepConfig.elementTriggered.ManageInteractivity(stepCanBePlayed);    
            }
        }

        foreach (var stepConfig in outOfStatePoints)
        {
            stepConfig.elementTriggered.ManageInteractivity(StepMeetsRequirements(stepConfig.elementTriggered));    
        }
        
        RefreshStepsInteractivity();

        foreach (var stepConfig in outOfStatePoints)
        {
            stepConfig.elementTriggered.gameObject.SetActive(!_playedPointsList.Contains(stepConfig.elementTriggered));
        }
    }

    /// <summary>
    /// Consults the gatekeeper points list to determine if the point to be played is valid for execution
    /// </summary>
    /// <param name="stepToPlay"></param>
    /// <returns></returns>
    private bool StepMeetsGatekeeperRequirements(PuzzleInteractivePoint stepToPlay)
    {
        // The inner break exits only its own loop, so the last matching config wins, and an
        // outOfStatePoints match overrides any state match. Gatekeepers are compared by reference,
        // and a point with no config passes.
        PuzzleStepConfig currentPoint = null;
        foreach (var step in inspectStates)
        {
            foreach (var steConfig in step.StepPoints)
            {
                if (steConfig.elementTriggered == stepToPlay)
                {
                    currentPoint = steConfig;
                    break;
                }
            }
        }
        foreach (var step in outOfStatePoints)
        {
            if (step.elementTriggered == stepToPlay)
            {
                currentPoint = step;
                break;
            }
        }

        if (currentPoint != null && currentPoint.keeperPointList.Count > 0)
        {
            foreach (var gatekeeperPoint in currentPoint.keeperPointList)
            {
                if (!_playedPointsList.Contains(gatekeeperPoint))
                {
                    return false;
                }
            }
        }
        return true;
    }

    private bool StepMeetsRequirements(PuzzleInteractivePoint stepToPlay)
    {
        // Requirements are matched by stepName, not by reference. Points found only in
        // outOfStatePoints have no config here and always pass. Any requirement fails while
        // nothing has been played, because All on an empty list is true.
        PuzzleStepConfig currentPoint = null;
        foreach (var step in inspectStates)
        {
            foreach (var steConfig in step.StepPoints)
            {
                if (steConfig.elementTriggered == stepToPlay)
                {
                    currentPoint = steConfig;
                    break;
                }
            }
        }
        
        if (currentPoint != null)
        {
            foreach (var requisite in currentPoint.requirementsList)
            {
                if (_playedPointsList.All(x => x.stepName != requisite.stepName))
                {
                    return false;
                }
            }
        }
        return true;
    }

    private void DisableAllOtherFlags(Animator animator)
    {
        // Calls SetBool on every animator parameter, whatever its type.
        foreach (var param in animator.parameters)
        {
            animator.SetBool(param.name, false);
        }
    }

    /// <summary>
    /// Lists the current state's active points plus any active out-of-state points. This is the
    /// pool the hint picks from.
    /// </summary>
    public List<PuzzleInteractivePoint> GetValidPoints()
    {
        var currentState = inspectStates[_currentInspectStateIndex];
        var list = new List<PuzzleInteractivePoint>();
        
        foreach (var stepConfig in currentState.StepPoints)
        {
            if (stepConfig.elementTriggered.IsPointActive)
            {
                list.Add(stepConfig.elementTriggered);
            }
        }
        
        foreach (var step in outOfStatePoints)
        {
            if (step.elementTriggered.IsPointActive)
            {
                list.Add(step.elementTriggered);
            }
        }
        
        return list;
    }
    #endregion

    #region Hints

    /// <summary>
    /// Duration in seconds of a non-instant hint turn.
    /// </summary>
    private const float _hintRotationTime = 0.5f;

    /// <summary>
    /// Turns the object to the point's hint rotation: HintVerticalRotation on the vertical axis and
    /// HintHorizontalRotation on the horizontal one. lookAtPos is the point's world position once
    /// turned. Unless instant, the turn is tweened and input waits for it.
    /// </summary>
    public void RotateTowardsObject(PuzzleInteractivePoint point, out Vector3 lookAtPos, bool instant)
    {
        // Kills any running turn so two tweens never drive the axes at once.
        if (_rotateSequence != null)
        {
            _rotateSequence.Kill();
        }

        Quaternion fromVertical = _verticalAxis.localRotation;
        Quaternion fromHorizontal = _horizontalAxis.localRotation;

        _currentRotationX = point.HintVerticalRotation;
        _currentRotationY = point.HintHorizontalRotation;
        _verticalAxis.localRotation = Quaternion.Euler(_currentRotationX, 0f, 0f);
        _horizontalAxis.localRotation = Quaternion.Euler(0f, _currentRotationY, 0f);
        // Read while the axes sit at the target rotation, so the position is the post-turn one
        // even when the turn is then tweened from the restored start.
        lookAtPos = point.transform.position;

        if (!instant)
        {
            _verticalAxis.localRotation = fromVertical;
            _horizontalAxis.localRotation = fromHorizontal;
            _rotateSequence = DOTween.Sequence();
            _rotateSequence.Join(_verticalAxis.DOLocalRotate(new Vector3(_currentRotationX, 0f, 0f), _hintRotationTime));
            _rotateSequence.Join(_horizontalAxis.DOLocalRotate(new Vector3(0f, _currentRotationY, 0f), _hintRotationTime));
        }
    }

    /// <summary>
    /// Turns the object towards a random point that can be played now. False, with a zero position,
    /// when there is none.
    /// </summary>
    public bool GetHintPos(out Vector3 pos)
    {
        var validPoints = GetValidPoints();
        if (isGameFinished || validPoints.Count == 0)
        {
            pos = Vector3.zero;
            return false;
        }

        // Always tweened. During the turn, press, drag and tap input are ignored.
        RotateTowardsObject(validPoints[Random.Range(0, validPoints.Count)], out pos, false);
        return true;
    }

    #endregion

    #region Zoom

    /// <summary>
    /// Blocked during any FTUE step. A negative diff zooms in and a positive one zooms out, at
    /// _zoomSpeed per second. At the default of 2, going from 0 to 1 takes half a second. For
    /// example, with values 60 and 30 and a normalized zoom of 0.5, the Lerp gives 45 for both
    /// cameras.
    /// </summary>
    protected override void onZoom(float diff, Vector2 touchapos, Vector2 touchbpos)
    {
        if (_ftueState >= 0)
        {
            return;
        }

        if (diff < 0f)
        {
            currentNormZoom = Mathf.Clamp01(currentNormZoom + _zoomSpeed * Time.deltaTime);
        }
        else if (diff > 0f)
        {
            currentNormZoom = Mathf.Clamp01(currentNormZoom - _zoomSpeed * Time.deltaTime);
        }
        
        var currentDistance = Mathf.Lerp(_maxDistance, _minDistance, currentNormZoom);

        _coreCamera.fieldOfView = currentDistance;
        _vfxCamera.fieldOfView = currentDistance;
    }
    
    #endregion

    #region FTUE

    /// <summary>
    /// Holds the vertical speed saved by FTUE step 1 so that step 2 can restore it.
    /// </summary>
    private float _originalVerticalSpeed;

    /// <summary>
    /// Opens and closes a step of the tutorial
    /// </summary>
    /// <param name="step">0 - zoom, 1 - drag </param>
    public void StartFtueStep(int step)
    {
        // Step 0 only blocks zoom. Step 1 subscribes to the current state's points and freezes
        // vertical rotation, so only horizontal drags turn the object. Step 2 restores the speed
        // saved by step 1, so step 1 must come first.
        _ftueState = step;
        if (_ftueState == 1)
        {
            var currentState = inspectStates[_currentInspectStateIndex];
            foreach (var stepConfig in currentState.StepPoints)
            {
                stepConfig.elementTriggered.OnInteractivityEnabledEvent += OnFtueElementInteractivityUpdate;
            }

            _originalVerticalSpeed = _rotationSpeedVertical;
            _rotationSpeedVertical = 0f;
        }else if (_ftueState == 2)
        {
            _rotationSpeedVertical = _originalVerticalSpeed;
        }
    }
    /// <summary>
    /// FTUE helper to press one of the elements
    /// </summary>
    public void FtuePress()
    {
        // Plays the first out-of-state point directly, skipping the tap checks and
        // OnElementPressed. outOfStatePoints must not be empty.
        PressOnElement(outOfStatePoints[0].elementTriggered);
        ManageInteractivePoints();
        
        Singleton<FTUEManager>.Instance.ExtraEnableEvent();
    }
    /// <summary>
    /// Helper function to determine if the current step has to wait until one of the required inspect points is available
    /// </summary>
    /// <param name="isInspectElementVisible"></param>
    public void OnFtueElementInteractivityUpdate(bool isInspectElementVisible)
    {
        // Each subscribed point calls this every frame while active. In step 1, the drag helper
        // dialogue is shown while that point's shine is hidden.
        if (_ftueState == -1)
        {
            return;
        }
        
        if (_ftueState == 1)
        {
            var currentSceneController =
                SceneManagement.SceneTransitionManager.Instance.GetLastSceneControllerOnScreen() as NarrativesSystem.NarrativeSceneController;
            
            if (currentSceneController != null)
            {
                currentSceneController.ToggleDialogueHelper("3dInspectDrag", !isInspectElementVisible);
            }
        }
    }

    /// <summary>
    /// Triggers the completition of the current FTUE step
    /// </summary>
    public void CheckForFTUEProgress()
    {
        if (_ftueState == -1)
        {
            return;
        }
        // In step 1, any press completes the step.
        if (_ftueState == 1)
        {
            CompleteFTUEStep();
        }
    }

    /// <summary>
    /// Removes the handler from each step's requirement points, then always advances the narrative,
    /// whatever the current step.
    /// </summary>
    public void CompleteFTUEStep()
    {
        if (_ftueState == 1)
        {
            foreach (var inspectState in inspectStates)
            {
                foreach (var step in inspectState.StepPoints)
                {
                    foreach (var requirement in step.requirementsList)
                    {
                        requirement.OnInteractivityEnabledEvent -= OnFtueElementInteractivityUpdate;
                    }
                }
            }
        }

        Singleton<NarrativesSystem.NarrativesManager>.Instance.PlayNextStep();
    }

    public void OnFTUETriggerCompleted()
    {
        Singleton<FTUEManager>.Instance.ExtraEnableEvent();
    }

    #endregion

    /// <summary>
    /// Structure used to determine valid combinations for RCG patterns
    /// </summary>
    [Serializable]
    public struct  StepPattern
    {
        /// <summary>
        /// A step survives InjectRCG only if its point's GameObject is in this list.
        /// </summary>
        public List<GameObject> possiblePattern;
    }
}
