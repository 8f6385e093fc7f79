/*
 * Hint presenter for the hidden-object task, with two paths. A paid hint first forces the
 * hidden-object zoom to zero and waits a set number of frames. It then runs the base particle
 * flight to a random hidden object and flashes that object when the particle finishes. Separately,
 * a free-hint coroutine waits for an idle period, flashes a random object for a while, and
 * repeats. A tap or a resume restarts it, and a pause stops it. Awake loads both timings from the
 * global free-hint table.
 */
using InputSystem;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HOHintPresenter : HintPresenter
{
    private MGHiddenObject _hiddenObjectController;
    private HOClickableSprite _randomHiddenObject;
    private MGHiddenObject _HOObject;
    private HOClickableSprite _freeHintHiddenObject;

    [SerializeField]
    private float _particleScale = 50;

    [SerializeField]
    private int _framesToWaitForCameraUpdate = 10;

    private IEnumerator waitingRoutine;

    /// <summary>
    /// These defaults are replaced in Awake by the values from the free-hint table.
    /// </summary>
    private float _inactiveTimeHint = 10f;
    private float _showInactiveHintTime = 5f;

    private bool isApplicationQuitting;

    protected override void OnInitialize(object controller)
    {
        _hiddenObjectController = (MGHiddenObject)controller;
        hintParticleSystem.transform.localScale = new Vector3(_particleScale, _particleScale, _particleScale);
    }

    protected override void ExecuteHint()
    {
        if (_HOObject == null)
        {
            // The hidden-object component is looked up once, on the first hint, and then cached.
            _HOObject = Singleton<MGController>.Instance.GetCurrentMinigameBlock().MinigameObject.GetComponent<MGHiddenObject>();
        }
        if (_HOObject != null)
        {
            _HOObject.ForceZoom(0f);
        }

        StartCoroutine(WaitForCameraToUpdate());
    }

    /// <summary>
    /// Moving the camera is async. We need to wait some frames, then go to current zoomed out
    /// position, and execute the base hint. In any other case, the positioning will not be
    /// accurate
    /// </summary>
    /// <returns>Coroutine callback</returns>
    private IEnumerator WaitForCameraToUpdate()
    {
        for (int i = 0; i < _framesToWaitForCameraUpdate; ++i)
        {
            yield return new WaitForEndOfFrame();
        }
        base.ExecuteHint();
    }

    protected override bool GetTargetPos(out Vector3 pos)
    {
        _randomHiddenObject = _hiddenObjectController.GetRandomHiddenObjectFromCurrentList();
        // The object's custom center is used when it has one; otherwise the sprite's position is
        // used. The result is converted to this presenter's local space for the base tween.
        var rhoPos = _randomHiddenObject.CustomCenter != null ? _randomHiddenObject.CustomCenter.transform.position : _randomHiddenObject.SpriteImage.transform.position;
        pos = transform.InverseTransformPoint(rhoPos);
        return true;
    }

    protected override void OnHintParticleFinish()
    {
        base.OnHintParticleFinish();
        _randomHiddenObject.ExecuteFlashAnimation();
    }

    protected override ETaskType GetTaskType()
    {
        return ETaskType.eHidden;
    }

    // Use this for initialization
    protected override void Awake()
    {
        base.Awake();
        // Entry 0 of the table is the idle time in seconds; entry 1 is how long the flash is
        // shown.
        List<int> FreeHintData = Singleton<GlobalConfigManager>.Instance.Minigame.FreeHintTimeTable[ETaskType.eHidden];
        _inactiveTimeHint = FreeHintData[0];
        _showInactiveHintTime = FreeHintData[1];
    }

    private void OnEnable()
    {
        Singleton<InputManager>.Instance.onTapEvent += ReactivatePlayer;
        Singleton<MGController>.Instance.PauseListener += StopInactiveHint;
        Singleton<MGController>.Instance.ResumeListener += StartInactiveHint;
    }

    private void OnDisable()
    {
        // While the application is quitting, the singletons are not touched.
        if(!isApplicationQuitting)
        {
            Singleton<InputManager>.Instance.onTapEvent -= ReactivatePlayer;
            Singleton<MGController>.Instance.PauseListener -= StopInactiveHint;
            Singleton<MGController>.Instance.ResumeListener -= StartInactiveHint;
            StopInactiveHint();
        }
        
    }

    private void OnApplicationQuit()
    {
        isApplicationQuitting = true;
    }

    IEnumerator waitForFreeHint()
    {
        while (true)
        {
            yield return new WaitForSeconds(_inactiveTimeHint);
            Vector3 hintPos;
            // GetTargetPos picks a new random object and overwrites _randomHiddenObject, the same
            // field a paid hint flashes when its particle finishes.
            if (CanGetHint() && GetTargetPos(out hintPos))
            {
                _freeHintHiddenObject = _randomHiddenObject;
                _freeHintHiddenObject.ExecuteFlashAnimation();
               
                yield return new WaitForSeconds(_showInactiveHintTime);
                _freeHintHiddenObject.StopFlashAnimation();
            }
        }
    }

    private void ReactivatePlayer(Vector2 fingerPos)
    {
        // Stopping and then starting restarts the idle countdown from zero. OnEnable does not
        // start it, so free hints begin only after the first tap or resume.
        StopInactiveHint();
        StartInactiveHint();
    }

    private void StopInactiveHint()
    {
        if (waitingRoutine != null)
        {
            StopCoroutine(waitingRoutine);
            // Clearing the reference is what allows StartInactiveHint to launch a new routine.
            waitingRoutine = null;

            if (_freeHintHiddenObject != null)
            {
                _freeHintHiddenObject.StopFlashAnimation();
            }
        }
    }

    private void StartInactiveHint()
    {
        if (waitingRoutine == null)
        {
            waitingRoutine = waitForFreeHint();
            StartCoroutine(waitingRoutine);
        }
    }
}
