/*
 * A close-case node that can be locked for a set time after failure. LockNode starts the fail-lock
 * countdown and registers it with the TimeManager under FullNodeID, and OnEnable resumes a stored
 * countdown. OnTaskComplete hides the timer and removes the task. While the lock runs, clicks are
 * ignored; otherwise a click opens the close-case window with this node as origin. Unlocking the
 * node through Init asks for the rate-us popup.
 */
using UnityEngine;
using TimeManagement;
using SaveSystem;
using UnityEngine.UI;
using SceneManagement;
using RateUsSystem;
using NarrativesSystem;

public class CNCloseCase : CaseNode
{
    [Header("Close Case Properties")]
    [SerializeField]
    private GameObject _timerObject;
    [SerializeField]
    private TimedTask _failLockTime;
    public string SuccessNarrativeID;
    public string FailNarrativeID;


    private bool _isRunning = false;
    private Text _timer;
    private int _currentStep;

    protected override void Awake ()
    {
        base.Awake();
        _timer = _timerObject.GetComponentInChildren<Text>();
        // Starts empty so no text shows before a countdown is attached.
        _timer.text = string.Empty;
    }


    void OnEnable()
    {
        TimedTask task = TimeManager.Instance.GetTaskWithId(FullNodeID);

        if (task != null)
        {
            _failLockTime = task;
            _isRunning = true;
            UpdateTimer();
            _timerObject.SetActive(true);
            StartCoroutine(_failLockTime.ResumeTask(OnTaskComplete));
        }
        else
        {
            _timerObject.SetActive(false);
        }
    }


    void Update()
    {
        if (!_isRunning || !_failLockTime.HaveSecondsChanged())
        {
            return;
        }

        UpdateTimer();
    }

    private void UpdateTimer()
    {
        _timer.text = _failLockTime.GetTimeLeftText();
    }



    protected override void ClickNode ()
    {
        // Clicks do nothing while the fail lock counts down.
        if (_failLockTime.IsRunning())
        {
            return;
        }

        CaseWindowSceneModel model = new CaseWindowSceneModel(SceneIndexEnum.CloseCaseWindow);
        model.origin = this;

        SceneTransitionManager.Instance.AddScene(SceneIndexEnum.CloseCaseWindow, model, false, false, true);
    }



    public override int GetCurrentStepIndex()
    {
        return _currentStep;
    }


    public override void Init (bool isLocked, GameObject lockedPrefab)
    {
        base.Init(isLocked, lockedPrefab);

        if(!isLocked)
        {
            RateUsManager.Instance.TryToShowRateUsPopup(ERateUsSources.ePartner);
        }
    }

    public void LockNode()
    {
        // A zero total duration means no lock is configured, so nothing starts and the step index
        // stays as it was.
        if (_failLockTime.TotalTime.Ticks == 0)
        {
            return;
        }

        _isRunning = true;
        _currentStep = 0;
        StartCoroutine( _failLockTime.StartTask(OnTaskComplete) );
        UpdateTimer();
        _timerObject.SetActive(true);

        TimeManager.Instance.AddTask(this.FullNodeID, _failLockTime);
    }

    private void OnTaskComplete()
    {
        _isRunning = false;
        _currentStep = 1;
        UpdateTimer();

        _timerObject.SetActive(false);

        TimeManager.Instance.RemoveTask(this.FullNodeID);
    }
}
