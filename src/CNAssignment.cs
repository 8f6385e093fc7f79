/*
 * A timed assignment node on the case board. Clicking it first reattaches any task the TimeManager
 * already holds under FullNodeID. It then opens the TimedProcess scene with a model carrying the
 * task, narratives, requirements and this node as the timegate case. StartTask begins the
 * countdown and registers the task; OnTaskComplete runs when that coroutine ends and moves the
 * step to 1. Claim sets every assigned staff member to resting, resets the task and removes it
 * from the TimeManager. While IsRunning, Update rewrites the timer text only when the task reports
 * that its seconds changed.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TimeManagement;
using SaveSystem;

public class CNAssignment : CNMinigame, IAssigment
{
    [Header("Rewards")]
    public int RewardReputation = 100;

    [Header("Assignment Properties")]
    [SerializeField]
    protected GameObject _timerObject;
    [SerializeField]
    protected TimedTask _assignmentTime;

    public GameObject AssignmentPrefab;

    public int RushCost;

    public bool IsRunning { get; protected set; }


    /// <summary>
    /// Text found under _timerObject in InitializeUI; UpdateTimer writes to it, so InitializeUI
    /// must run before any timer update.
    /// </summary>
    private Text _timer;
    /// <summary>
    /// 0 while the task runs, 1 after it completes or is claimed; GetCurrentStepIndex reports this
    /// value.
    /// </summary>
    private int _currentStep;



    protected virtual void Start()
    {
        InitializeUI();
    }

    protected void InitializeUI()
    {
        _timer = _timerObject.GetComponentInChildren<Text>();

        // A stored task under this node's id means the assignment was started earlier, so it
        // replaces the serialized task and its countdown is resumed.
        TimedTask task = TimeManager.Instance.GetTaskWithId(FullNodeID);

        if (task != null)
        {
            _assignmentTime = task;
            IsRunning = true;
            _timerObject.SetActive(true);
            StartCoroutine(_assignmentTime.ResumeTask(OnTaskComplete));
        }
        else
        {
            _timerObject.SetActive(false);
        }

        UpdateTimer();
    }




    protected void Update()
    {
        // Skips the text rewrite on frames where the shown seconds haven't changed.
        if (!IsRunning || !_assignmentTime.HaveSecondsChanged())
        {
            return;
        }

        UpdateTimer();
    }

    protected void UpdateTimer()
    {
        _timer.text = _assignmentTime.GetTimeLeftText();
    }





    #region Interface methods
    public bool GetIsRunning()
    {
        return IsRunning;
    }

    public TimedTask GetTimedTask()
    {
        return _assignmentTime;
    }

    public void StartTask()
    {
        IsRunning = true;
        _currentStep = 0;

        UpdateTimer();
        _timerObject.SetActive(true);

        StartCoroutine(_assignmentTime.StartTask(OnTaskComplete));

        // Registering under FullNodeID is what lets InitializeUI and ClickNode find and resume
        // this task later.
        TimeManager.Instance.AddTask(this.FullNodeID, _assignmentTime);
    }

    public GameObject GetAssignmentPrefab()
    {
        return this.AssignmentPrefab;
    }
    #endregion





    
    protected void OnTaskComplete()
    {
        IsRunning = false;
        _currentStep = 1;
        UpdateTimer();
    }

    public void Claim()
    {
        IsRunning = false;
        _currentStep = 1;

        _timerObject.SetActive(false);

        // Staff assigned to the task are freed before Reset runs.
        foreach (string staffName in _assignmentTime.AssignedStaffs)
        {
            PlayerProfile.Instance.SetStaffState(staffName, StaffSystem.EStaffStatus.Resting, StaffSystem.EStaffBusyLevel.None);
        }

        _assignmentTime.Reset();
        TimeManager.Instance.RemoveTask(this.FullNodeID);
    }

    protected override void ClickNode ()
    {
        TimedTask task = TimeManager.Instance.GetTaskWithId(FullNodeID);

        if (task != null)
        {
            _assignmentTime = task;
            IsRunning = true;
            _timerObject.SetActive(true);
            StartCoroutine(_assignmentTime.ResumeTask(OnTaskComplete));
        }
        else
        {
            _timerObject.SetActive(false);
        }

        // The energy cost comes from the global minigame table for the assignment task type,
        // overwriting any serialized value.
        Requirements.EnergyRequirement = GlobalConfigManager.Instance.Minigame.MinigameEnergyCost[ETaskType.eAssignment];

        TimedProcessModel model = new TimedProcessModel
        {
            sceneIndex = SceneManagement.SceneIndexEnum.TimedProcess,
            TaskProcess = _assignmentTime,
            TaskProcessId = FullNodeID,
            StartNarrative = _showNarrative ? _entryNarrativeID : string.Empty,
            EndNarrative = this._showNarrative ? this.exitNarrativeID : string.Empty,
            Type = TimedProcessType.Timegate,
            Requirements = this.Requirements,
            WindowTitleID = windowTitleID,
            WindowDescriptionID = windowDescriptionID,
            TimegateCase = this
        };

        SceneManagement.SceneTransitionManager.Instance.AddScene(SceneManagement.SceneIndexEnum.TimedProcess, model, false, false, true);

    }

    public string GetFullID()
    {
        return FullNodeID;
    }

    public int GetRushCost()
    {
        return RushCost;
    }

    public override int GetCurrentStepIndex()
    {
        return _currentStep;
    }

    public int GetRewardReputation()
    {
        return RewardReputation;
    }

    public StaffAndClueRequirement GetRequirements()
    {
        return Requirements;
    }
}
