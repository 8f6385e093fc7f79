/*
 * Base for the per-task hint buttons. The presenter stays inactive from Awake until Initialize,
 * which hands the controller to the subclass. The first presenter to initialize also sets the HUD
 * task type and adds the base hints. RequestHint spends one shared HUD hint through ExecuteHint.
 * ExecuteHint tweens the particle toward the subclass's target and, at the end, calls
 * OnHintParticleFinish. Update recomputes the button's interactable state every frame.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public abstract class HintPresenter : MonoBehaviour
{
    [SerializeField] private ParticleSystem _hintParticleSystem;
    [SerializeField] private Text _hintAmount;
    [SerializeField] protected Button _coreButton;

    private bool _initialized = false;
    private bool _hintInFlight = false;

    private const float _hintAnimationLenght = 0.5f;

    protected ParticleSystem hintParticleSystem
    {
        get { return _hintParticleSystem; }
    }

    protected virtual void Awake()
    {
        if (_initialized == false)
        {
            gameObject.SetActive(false);
        }
    }

    public void Initialize(object controller)
    {
        // The flag is set before activation, so the Awake triggered by SetActive does not
        // deactivate the object again.
        _initialized = true;
        gameObject.SetActive(true);
        if(_coreButton == null)
        {
            _coreButton = GetComponent<Button>();
        }
        _hintParticleSystem.gameObject.SetActive(false);
        OnInitialize(controller);
        // Only the first presenter initialized while the task type is eNone sets it and adds the
        // base hints.
        if (Singleton<HUDManager>.Instance.TaskType == ETaskType.eNone)
        {
            Singleton<HUDManager>.Instance.TaskType = GetTaskType();
            Singleton<HUDManager>.Instance.AddBaseHints();
        }
        
        RefreshHintAmount();
        _initialized = true;
    }

    protected abstract void OnInitialize(object controller);

    public void RequestHint()
    {
        if (Singleton<HUDManager>.Instance.CurrentHints > 0 && CanGetHint())
        {
            ExecuteHint();
            Singleton<HUDManager>.Instance.CurrentHints--;
            RefreshHintAmount();
        }
    }

    protected virtual void ExecuteHint()
    {
        Vector3 hintPos;
        if (GetTargetPos(out hintPos))
        {
            _hintParticleSystem.transform.position = transform.position;
            _hintParticleSystem.gameObject.SetActive(true);
            var targetPos = new Vector3(hintPos.x, hintPos.y, _hintParticleSystem.transform.position.z);
          
            _hintParticleSystem.DOKill();

            var tweenSeq = DOTween.Sequence();
            // While the particle is in flight, _hintInFlight keeps Update from re-enabling the
            // button.
            tweenSeq.AppendCallback(() => { _hintInFlight = true; _coreButton.interactable = false; });
            var rt = _hintParticleSystem.transform as RectTransform;

            rt.anchoredPosition3D = Vector3.zero;
            tweenSeq.Append(rt.DOAnchorPos(targetPos, _hintAnimationLenght));

            // The sequence is a 0.5 s move followed by a 0.4 s wait, so the finish callbacks fire
            // about 0.9 s after the start.
            tweenSeq.AppendInterval(_hintAnimationLenght - 0.1f);

            tweenSeq.AppendCallback(() => _hintInFlight = false);
            tweenSeq.AppendCallback(OnHintParticleFinish);
            _hintParticleSystem.Play();
        }
    }

    protected abstract ETaskType GetTaskType();

    protected virtual void OnHintParticleFinish()
    {
        RefreshHintAmount();
    }

    protected abstract bool GetTargetPos(out Vector3 pos);

    private void RefreshHintAmount()
    {
        _hintAmount.text = Singleton<HUDManager>.Instance.CurrentHints.ToString();
        _coreButton.interactable = (Singleton<HUDManager>.Instance.CurrentHints > 0);
    }

    void Update()
    {
        if (!_initialized)
        {
            return;
        }
        // Every frame this sets the interactable state from the timer and finish state, the
        // hint count and whether a hint particle is in flight.
        _coreButton.interactable = !_hintInFlight && CanGetHint() && Singleton<HUDManager>.Instance.CurrentHints > 0;
    }

    /// <summary>
    /// A hint needs initialization, a running timer and an unfinished minigame; subclasses may add
    /// further conditions.
    /// </summary>
    protected virtual bool CanGetHint()
    {
        bool canGetHint = _initialized &&
                          !Singleton<MGController>.Instance.isTimerStopped() &&
                          !Singleton<MGController>.Instance.isMinigameFinished();

        return canGetHint;
    }
}
