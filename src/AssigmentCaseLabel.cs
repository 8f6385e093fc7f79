/*
 * Drives the map label for one assignment case. Display reads the case's timed task from the time
 * manager and derives the case state from it. When a task exists, Display copies the task's staff
 * back into the case, and it resumes the countdown if the task is still running. A click opens the
 * timed-process scene with a model that carries the case, its requirements and this label.
 * StartTask builds and registers a new task. FinishTask is the coroutine callback that re-reads
 * the state and refreshes the icons. Update redraws the timer text only while the case is in
 * progress.
 */
using UnityEngine;
using UnityEngine.UI;
using CasesSystem;
using System;

public class AssigmentCaseLabel : GameCaseLabel
{
    // Elements
    [SerializeField] protected Image Thumbnail;
    [SerializeField] protected GameObject Highlight;
    [SerializeField] protected GameObject AnimatedTimer;
    [SerializeField] protected Text TimerText;
    [SerializeField] protected GameObject DoneIcon;
    [SerializeField] protected GameObject WarningIcon;
    [SerializeField] protected GameObject LockedIcon; // Represents if the player has not done the New User Experience

    // This object
    protected AssignmentCase _caseInfo;

    // Timer Attributes
    TimeManagement.TimedTask _assignmentTime;
    TimeManagement.TimedTask _assignmentExpirationTime;
    /// <summary>
    /// RemoveTask uses this key to remove the expiration task from the time manager; for the case
    /// ID "ASSI_100" it is "Expiration_ASSI_100".
    /// </summary>
    protected string _expirationCaseID => "Expiration_" + _caseInfo.ID;
    /// <summary>
    /// This is set only inside this class, and it is always recomputed from the time manager rather
    /// than set directly.
    /// </summary>
    public AssignmentCaseState caseState { get; private set; }

    // Display the information about the Assigment Case
    // If the Assigment is AS_NOT_STARTED: the timer is hidden
    // If the Assigment is AS_IN_PROGRESS: the timer is shown and resumed
    // If the Assigment is AS_FINISHED: the timer is hidden
    public override void Display(GameCase caseInfo)
    {
        // Base call
        base.Display(caseInfo);
        
        // The cast throws InvalidCastException if a case of another type is passed, so this label
        // accepts only AssignmentCase.
        _caseInfo = (AssignmentCase)caseInfo;

        // Get the assigment data if exists
        TimeManagement.TimedTask foundTask = _caseInfo.GetAssigmentTask();
        // No task gives NotStarted, a running task gives InProgress, and any other task gives
        // Finished.
        caseState = _caseInfo.GetAssigmentTaskState();

        // This runs after caseState is set so the icons match it. RefreshUIAppareance returns
        // early during the tutorial without touching AnimatedTimer, so the switch below still sets
        // the timer's visibility.
        RefreshUIAppareance();

        switch (caseState)
        {
            case AssignmentCaseState.InProgress:

                _assignmentTime = foundTask;

                // The case's staff list is rebuilt from the stored task, which makes the task the
                // source of the assigned staff after a reload.
                _caseInfo.StaffAssigned.Clear();
                foreach (var staff in _assignmentTime.AssignedStaffs)
                {
                    _caseInfo.StaffAssigned.Add(staff);
                }

                // Activate and Deactivate the Gameplay Components
                AnimatedTimer.SetActive(true);

                // ResumeTask restarts the countdown coroutine with FinishTask as its callback.
                // UpdateTimer then fills the text at once, without waiting for Update to see the
                // seconds change.
                ResumeTask();
                UpdateTimer();
                break;
            case AssignmentCaseState.Finished:
            
                // Activate and Deactivate the Gameplay Components
                AnimatedTimer.SetActive(false);

                _assignmentTime = foundTask;
                _caseInfo.StaffAssigned.Clear();

                foreach (var staff in _assignmentTime.AssignedStaffs)
                {
                    _caseInfo.StaffAssigned.Add(staff);
                }

                break;
            case AssignmentCaseState.NotStarted:

                // Activate and Deactivate the Gameplay Components
                AnimatedTimer.SetActive(false);
                break;
            default: break;
        }
    }

    public override void OnCaseLabelClick()
    {
        // Block interaction if the block component is active
        FTUEBlocker ftueBlocker = GetComponent<FTUEBlocker>();
        // The blocker component is optional. When it is present and refuses the click, only the
        // narrative is shown and the scene is not opened.
        if (ftueBlocker != null && !ftueBlocker.CanClick())
        {
            FTUEManager.Instance.ShowBlockNarrative();
            return;
        }

        base.OnCaseLabelClick();

        // Define the arguments to send to the Timed Process Scene
        // the requirements calculated for the assigment meeting
        var staffAndClueRequirement = new StaffAndClueRequirement
        {
            EnergyRequirement = _caseInfo.EnergyRequirement,
            StaffAmountRequirement = _caseInfo.StaffRequirement.Count,
            SlotsRequirements = _caseInfo.StaffRequirement
        };

        // Before the case starts there is no task, so a blank TimedTask is sent instead of null.
        var timedProcessModel = new TimedProcessModel()
        {
            sceneIndex = SceneManagement.SceneIndexEnum.TimedProcess,
            TaskProcess = _assignmentTime == null ? new TimeManagement.TimedTask() : _assignmentTime,
            TaskProcessId = _caseInfo.ID,
            Type = TimedProcessType.Assignment,
            Requirements = staffAndClueRequirement,
            WindowTitleID = _caseInfo.TitleKey,
            WindowDescriptionID = _caseInfo.DescriptionKey,
            AssignmentCase = _caseInfo,
            AssignmentCaseLabel = this,
        };

        // add scene with context
        Singleton<SceneManagement.SceneTransitionManager>.Instance.AddScene(
            SceneManagement.SceneIndexEnum.TimedProcess,
            timedProcessModel,
            false,
            false,
            true
        );
    }

    /// <summary>
    /// The &amp;&amp; short-circuits, so _assignmentTime is read only in InProgress. That state is
    /// reached only through Display or StartTask, and both of them assign the task.
    /// </summary>
    void Update()
    {
        // Only update if the timer is running
        if (caseState == AssignmentCaseState.InProgress && _assignmentTime.HaveSecondsChanged())
        {
            UpdateTimer();
        }
    }

    void UpdateTimer()
    {
        var textToDisplay = _assignmentTime.GetTimeLeftText();
        TimerText.text = textToDisplay;
    }

    /// <summary>
    /// The DB lookup throws KeyNotFoundException if the case Type is missing from the assets
    /// database. Done and warning are cleared first, so only the current state turns an icon on.
    /// </summary>
    protected override void RefreshUIAppareance()
    {
        // Set the new thumb
        var prototypeData = AssignmentCaseManager.Instance.AssignmentCaseAssetsDatabase.DB[_caseInfo.Type];
        
        Sprite caseImage = prototypeData.CaseImage;
        Thumbnail.sprite = caseImage;

        DoneIcon.SetActive(false);
        WarningIcon.SetActive(false);

        var ftue = FTUEManager.Instance.FtueStep < Constants.FTUE_CompletedHQTutorial;
        LockedIcon.SetActive(ftue);

        if (ftue)
            return;

        switch (caseState)
        {
            case AssignmentCaseState.NotStarted:
                AnimatedTimer.SetActive(false);

                break;
            case AssignmentCaseState.InProgress:
                AnimatedTimer.SetActive(true);

                break;
            case AssignmentCaseState.Finished:
                AnimatedTimer.SetActive(false);

                DoneIcon.SetActive(true);

                break;
            default: break;
        }
    }
    
    public void StartTask()
    {
        // TimeLimit is in minutes, so 1.5 becomes 90 seconds. The int cast truncates, so 0.99
        // minutes gives 59 seconds.
        _assignmentTime = new TimeManagement.TimedTask { Seconds = (int)(_caseInfo.TimeLimit * 60) };

        foreach (var staff in _caseInfo.StaffAssigned)
        {
            _assignmentTime.AssignedStaffs.Add(staff);
        }

        // The coroutine runs on this MonoBehaviour. AddTask must come before
        // GetAssigmentTaskState, because the state is read back from the time manager by case ID.
        StartCoroutine(_assignmentTime.StartTask(FinishTask));
        _assignmentTime?.TriggerPushNotification(PushNotifications.PushNotificationIdentifier.AssignmentTaskCompleted);
        TimeManagement.TimeManager.Instance.AddTask(_caseInfo.ID, _assignmentTime);
        caseState = _caseInfo.GetAssigmentTaskState();
        RefreshUIAppareance();
    }

    public void ResumeTask()
    {
        StartCoroutine(_assignmentTime.ResumeTask(FinishTask));

        caseState = _caseInfo.GetAssigmentTaskState();
        RefreshUIAppareance();
    }

    public void RushTask()
    {
        _assignmentTime.FinishTask();
    }

    /// <summary>
    /// This is the completion callback for StartTask and ResumeTask. It re-reads the state from the
    /// time manager, so the Finished icon appears only once the stored task has stopped running.
    /// </summary>
    public void FinishTask()
    {
        if (StaffTrayWindowHandler.Instance.IsOpen)
        {
            StaffTrayWindowHandler.Instance.Refresh();
        }

        // Change the associated icons
        caseState = _caseInfo.GetAssigmentTaskState();
        RefreshUIAppareance();

        // cancel the push notification
        _assignmentTime?.CancelPushNotification();
    }

    /// <summary>
    /// Both time-manager entries and the local tasks are cleared before the case leaves its
    /// district. The districts are then refreshed so the label's removal shows.
    /// </summary>
    public void RemoveTask()
    {
        // Reset the task for the object
        TimeManagement.TimeManager.Instance.RemoveTask(_caseInfo.ID);
        TimeManagement.TimeManager.Instance.RemoveTask(_expirationCaseID);

        _assignmentTime?.Reset();
        _assignmentExpirationTime?.Reset();

        _district.RemoveAssigmentCaseFromDistrict(_caseInfo);
        DistrictsHandler.Instance.RefreshDistricts();

        // cancel the push notification
        _assignmentTime?.CancelPushNotification();
    }
}
