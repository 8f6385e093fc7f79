/*
 * Owns the tally canvas and routes each tally to one handler chosen by TallyType. onAwake maps
 * every serialized TallyPointer to its handler and GameObject. ShowTally reads a
 * TallyManagerModel, shows the canvas for most types, then calls the handler's Init and ShowTally
 * in that order. OnIntroAnimFinished turns on tap and button skipping and forwards to the handlers
 * that start their own steps; SkipTally and CloseTally take those listeners off again. Handlers
 * subscribe to OnForceValuesUpdate, which UpdateStatusBarValues raises.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using System;
using InputSystem;
using ParticleVFX;

public class TallyManager : Singleton<TallyManager>
{
    public enum TallyType
    {
        Task,
        Assignment,
        Archive,
        RCGStat,
        CaseResolved,
        PartialConclusion
    }

    /// <summary>
    /// Set by ShowTally. The other methods read its TallyType, so they must be called after
    /// ShowTally.
    /// </summary>
    private TallyManagerModel _model;

    [SerializeField] private GameObject _backgroundCluesParent;
    [SerializeField] private List<TallyPointer> _talliesObjects;

    /// <summary>
    /// Built in onAwake from _talliesObjects. A repeated type keeps the last entry, and an unmapped
    /// type throws KeyNotFoundException on lookup.
    /// </summary>
    private Dictionary<TallyType, ITallyWindowHandler> _quickAccess;
    private Dictionary<TallyType, GameObject> _quickAccessObjs;
    public Button skipTally;
    private Canvas _canvas;

    public Canvas Canvas => _canvas;

    public event Action OnForceValuesUpdate;

    [Serializable]
    private class TallyPointer
    {
        public TallyType type;
        public GameObject tallyHandler;
    }

    protected override void onAwake()
    {
        base.onAwake();

        // Passing true finds the canvas even when it is inactive. It is hidden at start and shown
        // for each tally.
        _canvas = this.GetComponentInChildren<Canvas>(true);
        _canvas.gameObject.SetActive(false);
        
        _quickAccess = new Dictionary<TallyType, ITallyWindowHandler>();
        _quickAccessObjs = new Dictionary<TallyType, GameObject>();
        foreach (TallyPointer tallyPointer in _talliesObjects)
        {
            _quickAccess[tallyPointer.type] = tallyPointer.tallyHandler.GetComponent<ITallyWindowHandler>();
            _quickAccessObjs[tallyPointer.type] = tallyPointer.tallyHandler;
        }
    }

    public TallyType GetCurrentType
    {
        get { return _model.TallyType; }
    }

    public T GetTallyAs<T>(TallyType type)
    {
        return (T)_quickAccess[type];
    }
    
    public void ShowTally(params object[] args)
    {
        _model = (TallyManagerModel)args[0];
        ITallyWindowHandler handler = _quickAccess[_model.TallyType];
        // Task and Archive tallies leave the canvas and handler object as they are here.
        // DisplayTally shows them when it is called.
        if (_model.TallyType != TallyType.Task && _model.TallyType != TallyType.Archive)
        {
            _backgroundCluesParent.SetActive(false);
            _canvas.gameObject.SetActive(true);
            _quickAccessObjs[_model.TallyType].SetActive(true);
        }
        
        // Init runs on every show, before ShowTally, so handlers rebuild their step arrays and
        // subscribe again each time.
        handler.Init();
        handler.ShowTally(_model.TallyModel);
    }

    public void SkipTally()
    {
        SkipTally(Vector2.zero);
    }

    public void UpdateStatusBarValues()
    {
        if (OnForceValuesUpdate != null)
        {
            OnForceValuesUpdate();
        }
    }
    
    public void SkipTally(Vector2 fingerPos)
    {
        // Listeners come off before the CanSkipRightNow check. If any step refuses, the method
        // returns with skipping no longer offered for this tally.
        InputManager.Instance.onTapEvent -= SkipTally;
        skipTally.onClick.RemoveListener(SkipTally);
        skipTally.gameObject.SetActive(false);

        ITallyWindowHandler tallyHandler = _quickAccess[_model.TallyType];

        for (int stepIndex = 0; stepIndex < tallyHandler.TallySteps.Length; stepIndex++)
        {
            if (!tallyHandler.TallySteps[stepIndex].CanSkipRightNow()) return;
        }
        
        tallyHandler.Skipped = true;
        
        // Only the exact TaskTallyHandler type counts as a task. Other handlers also have each
        // stopped step shown.
        bool isTask = tallyHandler.GetType().Equals(typeof(TaskTallyHandler));
        if (isTask)
        {
            ((MonoBehaviour)tallyHandler).StopAllCoroutines();
        }
        else
        {
            ((MonoBehaviour)tallyHandler).StopCoroutine(tallyHandler.StepsCoroutine());
        }
        
        // Kills every running DOTween tween, not only this tally's.
        DOTween.KillAll();

        int i;
        // Stops every step but the last, and the loop leaves i on the last index, which is then
        // played. With 4 steps, steps 0 to 2 are stopped and step 3 plays.
        for (i = 0; i < tallyHandler.TallySteps.Length-1; i++)
        {
            tallyHandler.TallySteps[i].StopStep();
            if (!isTask) tallyHandler.TallySteps[i].ShowStep();
        }

        VFXManager.Instance.StopAllParticleSystems();

        ((MonoBehaviour)tallyHandler).StartCoroutine(tallyHandler.TallySteps[i].PlayStep());

        for (i = 0; i < tallyHandler.TallyAnimators.Length-1; i++)
        {
            // Jumps each animator except the last to normalized time 1 of its current layer-0
            // state, which is the end of that state.
            tallyHandler.TallyAnimators[i].Play(tallyHandler.TallyAnimators[i].GetCurrentAnimatorStateInfo(0).fullPathHash, 0, 1);
        }
    }

    public void CloseTally()
    {
        InputManager.Instance.onTapEvent -= SkipTally;
        skipTally.onClick.RemoveListener(SkipTally);
        skipTally.gameObject.SetActive(false);

        _quickAccess[_model.TallyType].CloseTally();
    }

    public void DisplayTally()
    {
        _canvas.gameObject.SetActive(true);
        _quickAccessObjs[_model.TallyType].SetActive(true);
        _quickAccess[_model.TallyType].DisplayTally();
    }
    
    public void OnIntroAnimFinished()
    {
        InputManager.Instance.onTapEvent += SkipTally;
        skipTally.onClick.AddListener(SkipTally);
        skipTally.gameObject.SetActive(true);

        // Assignment, Task and Archive handlers start their steps here. Other types only get
        // skipping enabled.
        switch (_model.TallyType)
        {
            case TallyType.Assignment:
                SimplifiedTallyHandler simplifiedTallyHandler = _quickAccess[_model.TallyType] as SimplifiedTallyHandler;
                simplifiedTallyHandler.OnIntroAnimFinished();
                break;
           case TallyType.Task:
           case TallyType.Archive:
                TaskTallyHandler taskTallyHandler = _quickAccess[_model.TallyType] as TaskTallyHandler;
                taskTallyHandler.OnIntroAnimFinished();
                break;
        }
    }

    public void RemoveSkipListeners()
    {
        InputManager.Instance.onTapEvent -= SkipTally;
        skipTally.onClick.RemoveListener(SkipTally);
        skipTally.gameObject.SetActive(false);
    }

    public void DisableAllAnimators()
    {
        // Without includeInactive, this reaches only animators on active objects.
        Animator[] animators = GetComponentsInChildren<Animator>();
        foreach (var animator in animators)
        {
            animator.enabled = false;
        }
    }
}

public class TallyManagerModel : BaseWindowSceneModel
{
    /// <summary>
    /// Selects the handler; TallyModel is passed to that handler's ShowTally as args[0].
    /// </summary>
    public TallyManager.TallyType TallyType;

    public BaseWindowSceneModel TallyModel;
}

public class CaseTallySceneModel : BaseWindowSceneModel
{
    public bool IsGuilty;
    public Sprite BackImage;
    public Action OnComplete;
}

public class TaskTallySceneModel : BaseWindowSceneModel
{
    
}
