/*
 * Runs a single window that takes a timed process, either an assignment case or a timegate case,
 * through three modes. In briefing, staff are picked into slots through the staff tray and the
 * energy cost is shown. In waiting, a countdown runs and can be rushed with hard currency. In
 * claim, rewards are granted. ShowWindow chooses the starting mode from the model's task, and
 * ChangeWindowMode runs the matching setup method from the StateSetup table. Update polls the task
 * each frame while waiting and switches to claim when time runs out. Starting the task is a
 * coroutine that spends energy first and only then marks staff busy and stores their UIDs.
 */
using ApplangaSDK.Unity;
using CasesSystem;
using NarrativesSystem;
using SceneManagement;
using StaffSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TimeManagement;
using UnityEngine;
using UnityEngine.UI;
using InputSystem;
using ParticleVFX;
using SaveSystem;
using AnalyticsSystem;
using HeadquartersSystem;

/// <summary>
/// Only the first child (_root) is shown or hidden, so this component's own GameObject stays active
/// and Update keeps running while the window is hidden.
/// </summary>
public class TimedProcessWindowHandler : Singleton<TimedProcessWindowHandler>, IBriefingWindowHandler, IWindowHandler
{
    /// <summary>
    /// Slot views for briefing. Only the first StaffAmountRequirement entries are used, and
    /// BriefingMode sets each SlotIndex to the array position so SelectStaffMember can index back
    /// by it. The array must be at least as long as the largest staff requirement.
    /// </summary>
    [SerializeField] StaffSlotHandler[] _uIStaffSlots = null;

    /// <summary>
    /// Set by ShowWindow and read by nearly every other member, so none of them may run before
    /// ShowWindow has been called.
    /// </summary>
    TimedProcessModel _model;
    TimedTask _assignmentTime;
    TimedProcessType _type;
    /// <summary>
    /// Added to EnergyRequirement wherever the energy cost is displayed, checked or charged.
    /// CheckRequirements resets it to 0.
    /// </summary>
    int _caseEnergyModifier;
    /// <summary>
    /// Sum of the ReputationMultiplier of the staff in the required slots, rebuilt from 0 on each
    /// CheckRequirements. For example, staff with 1.2 and 0.8 give 2.0.
    /// </summary>
    float _caseRepMultiplierModifier;

    /// <summary>
    /// Mode setup actions indexed by (int)TimedProcessWindowMode, filled in onAwake.
    /// </summary>
    Action[] StateSetup = null;
    /// <summary>
    /// The enum's integer values index StateSetup, so their order matters. Max is only the table
    /// size, not a usable mode.
    /// </summary>
    enum TimedProcessWindowMode
    {
        Briefing,
        Waiting,
        Claim,
        Max
    }
    /// <summary>
    /// Update acts only while this is Waiting, and ChangeWindowMode updates it after the setup
    /// action has run.
    /// </summary>
    TimedProcessWindowMode _currentMode;

    string _windowTitleID = string.Empty;
    string _windowDescriptionID = string.Empty;
    int _staffAmountRequirement = 2;

    [SerializeField] Text WindowTitle = null;
    [SerializeField] Text WindowDescription = null;
    /// <summary>
    /// Element 0 parents the staff portraits for waiting and element 1 those for claim. Children
    /// are matched by position to the UIDs in AssignedStaffs, so each parent needs at least as many
    /// children as assigned staff.
    /// </summary>
    [SerializeField] Transform[] _assignedStaffSlots = null;
    [SerializeField] Image _windowBackground = null;
    /// <summary>
    /// Playlist switched to by ChangeState once the start narrative has finished.
    /// </summary>
    [SerializeField] string _narrativeEndAudio = null;

    [Header("Briefing vars")]
    [SerializeField] GameObject _briefingArea = null;
    [SerializeField] Text _timeText = null;
    [SerializeField] Button _startButton = null;
    [SerializeField] Text _uiCaseEnergy = null;
    [SerializeField] GameObject _briefTimegateRewardArea = null;

    [SerializeField] GameObject _briefAssignmentRewardArea = null;
    [SerializeField] Image _windowIcon = null;
    [SerializeField] Text _briefSafetyReward = null;
    [SerializeField] Text _briefCashReward = null;
    [SerializeField] Text _briefRepReward = null;

    [Header("VFX")]
    [SerializeField] RectTransform _energyAnchor = null;

    [Header("Waiting vars")]
    [SerializeField] private GameObject _waitingParent;
    [SerializeField] GameObject _waitingArea = null;
    [SerializeField] Text _currentTimeText = null;
    [SerializeField] Text _waitDescription = null;
    [SerializeField] Button _rushButton = null;
    [SerializeField] Text _rushValue = null;
    [SerializeField] GameObject _waitTimegateRewardArea = null;

    [SerializeField] GameObject _waitAssignmentRewardArea = null;
    [SerializeField] Text _waitSafetyReward = null;
    [SerializeField] Text _waitCashReward = null;
    [SerializeField] Text _waitRepReward = null;

    [SerializeField] Transform _timegateParent = null;
    /// <summary>
    /// Instance of the case's timegate prefab under _timegateParent. WaitingMode creates a new one
    /// each time it runs, ClaimMode creates one only if none exists, and Claim always creates
    /// another one.
    /// </summary>
    AssignmentTimegateHelper Timegate;

    [Header("Claim vars")]
    [SerializeField] GameObject _claimArea = null;
    [SerializeField] GameObject _claimTimegateRewardArea = null;

    [SerializeField] GameObject _claimAssignmentRewardArea = null;
    [SerializeField] Text _claimDescription = null;
    [SerializeField] Text _claimSafetyReward = null;
    [SerializeField] Text _claimCashReward = null;
    [SerializeField] Text _claimRepReward = null;
    [SerializeField] Text _timeEndedText = null;
    /// <summary>
    /// The window content object that is toggled instead of this object.
    /// </summary>
    GameObject _root;

    /// <summary>
    /// _root must be assigned before HideWindow, which deactivates it. The mode table is built here
    /// so ShowWindow and ChangeWindowMode can dispatch through it.
    /// </summary>
    protected override void onAwake()
    {
        // The first child is assumed to hold the whole visible window, including the Canvas that
        // ProcessMinigameStart reads.
        _root = transform.GetChild(0).gameObject;

        StateSetup = new Action[(int)TimedProcessWindowMode.Max];
        StateSetup[(int)TimedProcessWindowMode.Briefing] = BriefingMode;
        StateSetup[(int)TimedProcessWindowMode.Waiting] = WaitingMode;
        StateSetup[(int)TimedProcessWindowMode.Claim] = ClaimMode;
        _currentMode = TimedProcessWindowMode.Briefing;

        // The window starts hidden with every slot cleared.
        HideWindow();
    }

    /// <summary>
    /// Clears every slot in the array, not only the required ones, passing false to ClearStaff. It
    /// closes the tray only if a tray instance exists.
    /// </summary>
    public void HideWindow()
    {
        ClearStaffSelected();
        HideTray();
        _root.SetActive(false);
    }

    /// <summary>
    /// args[0] must be a TimedProcessModel: an empty args array throws IndexOutOfRangeException and
    /// any other type throws InvalidCastException.
    /// </summary>
    public void ShowWindow(params object[] args)
    {
        _model = (TimedProcessModel)args[0];

        // Finding window mode through process model's task
        if (_model.TaskProcess.StartTime == DateTime.MinValue)
        {
            // A StartTime of DateTime.MinValue means the task was never started.
            _currentMode = TimedProcessWindowMode.Briefing;
        }
        else
        {
            // A started task with zero or negative time left is ready to claim. With any time left
            // it is still running.
            if (_model.TaskProcess.TimeLeft <= TimeSpan.Zero)
                _currentMode = TimedProcessWindowMode.Claim;
            else
                _currentMode = TimedProcessWindowMode.Waiting;
        }

        // Setup runs directly from the table because _currentMode is already set. The title and
        // description below are filled afterwards for every mode.
        StateSetup[(int)_currentMode]();

        // The ID is passed to Applanga.GetString as both the key and the default text.
        WindowTitle.text = Applanga.GetString(_model.WindowTitleID, _model.WindowTitleID);
        WindowDescription.text = Applanga.GetString(_model.WindowDescriptionID, _model.WindowDescriptionID);
        // The wait and claim panels reuse the already localized description.
        _waitDescription.text = WindowDescription.text;
        _claimDescription.text = WindowDescription.text;

        _root.SetActive(true);
    }

    /// <summary>
    /// ANDs IsEmpty over the required slots only. With a requirement of 0 the loop never runs and
    /// the result is true.
    /// </summary>
    public bool AreAllSlotsSelected()
    {
        bool b = true;
        for (int i = 0; i < _model.Requirements.StaffAmountRequirement; ++i)
        {
            b &= !_uIStaffSlots[i].IsEmpty;
        }

        return b;
    }

    public void ClearStaffSelected()
    {
        foreach (StaffSlotHandler s in _uIStaffSlots)
        {
            s.ClearStaff(false);
        }
    }

    public void HideTray()
    {
        if (StaffTrayWindowHandler.Instance != null)
            StaffTrayWindowHandler.Instance.HideWindow();
    }

    /// <summary>
    /// Searches every slot, including slots hidden beyond the current requirement.
    /// </summary>
    public bool IsStaffSelected(string UID)
    {
        return _uIStaffSlots.Any(s => !s.IsEmpty && s.CurrentCard.Staff.UID == UID);
    }

    /// <summary>
    /// Toggles a card. If the card already sits in a slot, that slot is cleared and the method
    /// returns early, leaving the tray's SelectedSlot as it was. Otherwise the card goes into the
    /// slot chosen in the tray, or into a slot picked automatically.
    /// </summary>
    public void SelectStaffMember(StaffCardController card)
    {
        StaffSlotHandler selectedSlot = StaffTrayWindowHandler.Instance.SelectedSlot;

        // If already in list, remove
        if (IsStaffSelected(card.Staff.UID))
        {
            // First exists because IsStaffSelected has just confirmed that a matching slot exists.
            StaffSlotHandler currentSlot = _uIStaffSlots.First(p => !p.IsEmpty && p.CurrentCard.Staff.UID == card.Staff.UID);
            currentSlot.ClearStaff(true);

            CheckRequirements();
            return;
        }

        // The tray's chosen slot is used without checking its type requirement.
        if (selectedSlot != null)
        {
            // Remove selected from earlier slot
            if (!selectedSlot.IsEmpty)
                StaffTrayWindowHandler.Instance.SetStaffAsSelected(selectedSlot.CurrentCard, false);

            // SlotIndex equals the array position, so this is the same slot as selectedSlot.
            _uIStaffSlots[selectedSlot.SlotIndex].StaffSelected(card, string.Empty);

            StaffTrayWindowHandler.Instance.SetStaffAsSelected(selectedSlot.CurrentCard, true);
        }
        else
        {
            // Auto-pick: the first empty required slot wins at once, whatever its type
            // requirement. Failing that, the last filled slot whose requirement fits is taken and
            // its card is replaced. For example, with 2 slots both filled, slot 0 typed None and
            // slot 1 of another type, slot 0 is chosen; if both fit, slot 1 is chosen.
            for (int i = 0; i < _model.Requirements.StaffAmountRequirement; ++i)
            {
                if (_uIStaffSlots[i].IsEmpty)
                {
                    selectedSlot = _uIStaffSlots[i];
                    break;
                }
                if (_uIStaffSlots[i].SlotRequirement == null             // Slot has no requirements
                    || _uIStaffSlots[i].SlotRequirement.TypeRequirement == card.Staff.Type      // Staff type fits
                    || _uIStaffSlots[i].SlotRequirement.TypeRequirement == EStaffType.None      // or is None (any)
                    )
                {
                    selectedSlot = _uIStaffSlots[i];
                }
            }

            // If no slot fits, selectedSlot stays null and the selection is ignored.
            if (selectedSlot == null)
                return;

            // Remove selected from earlier slot
            if (!selectedSlot.IsEmpty)
                StaffTrayWindowHandler.Instance.SetStaffAsSelected(selectedSlot.CurrentCard, false);

            selectedSlot.StaffSelected(card, string.Empty);

            StaffTrayWindowHandler.Instance.SetStaffAsSelected(selectedSlot.CurrentCard, true);
        }

        // The energy text and start button are refreshed, then the tray selection is reset. The
        // tray closes once every required slot is filled.
        CheckRequirements();

        StaffTrayWindowHandler.Instance.SelectedSlot = null;
        if (AreAllSlotsSelected())
            HideTray();
    }

    public void SetActive(bool isActive)
    {
        _root.SetActive(isActive);
    }

    /// <summary>
    /// Opens the tray with this handler and the model's requirements, then re-marks the cards that
    /// are already placed so the tray shows them as taken.
    /// </summary>
    public void ShowTray()
    {
        StaffTrayWindowHandler.Instance.ShowWindow(this, _model.Requirements);

        // Cards already sitting in the required slots are marked again in the tray.
        for (int i = 0; i < _model.Requirements.StaffAmountRequirement; ++i)
        {
            if (!_uIStaffSlots[i].IsEmpty)
            {
                StaffTrayWindowHandler.Instance.SetStaffAsSelected(_uIStaffSlots[i].CurrentCard, true);
            }
        }
    }

    /// <summary>
    /// The start button is interactable only when every required slot is filled. For example, with
    /// EnergyRequirement 5 and a modifier of 0, the energy text reads "5".
    /// </summary>
    void CheckRequirements()
    {
        bool check = true;

        _caseEnergyModifier = 0;
        _caseRepMultiplierModifier = 0;

        for (int i = 0; i < _model.Requirements.StaffAmountRequirement; ++i)
        {
            check &= !_uIStaffSlots[i].IsEmpty;
            if (!_uIStaffSlots[i].IsEmpty)
            {
                _caseRepMultiplierModifier += _uIStaffSlots[i].CurrentCard.Staff.ReputationMultiplier;
            }
        }

        _startButton.interactable = check;
        _uiCaseEnergy.text = $"{_model.Requirements.EnergyRequirement + _caseEnergyModifier}";
    }

    /// <summary>
    /// Only when the case-board node is already completed, i.e. on a replay, is the amount scaled
    /// by the global retry multiplier. Mathf.RoundToInt rounds to the nearest integer, and halves
    /// go to the even number: with a multiplier of 0.5, an amount of 25 gives 12.5, which rounds to
    /// 12.
    /// </summary>
    int ApplyRetryPenalization(int amount)
    {
        if (Singleton<CaseBoardProgressionManager>.Instance.IsNodeCompleted(_model.TimegateCase.GetFullID()))
        {
            float result = amount * Singleton<GlobalConfigManager>.Instance.Task.RetryPenalizationMultiplier;
            return Mathf.RoundToInt(result);
        }

        return amount;
    }

    public void BriefingMode()
    {
        _waitingParent.SetActive(false);
        _briefingArea.SetActive(true);
        _waitingArea.SetActive(false);
        _claimArea.SetActive(false);

        // An empty requirement list is filled with one None requirement per required staff member.
        // This changes the model's own list, so later opens find it already filled.
        if (_model.Requirements.SlotsRequirements.Count == 0)
        {
            for (int i = 0; i < _model.Requirements.StaffAmountRequirement; ++i)
            {
                _model.Requirements.SlotsRequirements.Add(new StaffRequirement { LevelRequirement = 0, TypeRequirement = EStaffType.None });
            }
        }

        for (int i = 0; i < _uIStaffSlots.Length; ++i)
        {
            // Slots beyond the requirement are hidden.
            _uIStaffSlots[i].gameObject.SetActive(i < _model.Requirements.StaffAmountRequirement);
            _uIStaffSlots[i].SlotIndex = i;
            // ElementAtOrDefault returns null when the list is shorter than the slot index, and a
            // null requirement lets any staff type fit in SelectStaffMember.
            _uIStaffSlots[i].SlotRequirement = _model.Requirements.SlotsRequirements.ElementAtOrDefault(i);
        }

        // Run before the rewards are filled so the start button and energy text match the slots as
        // they are now.
        CheckRequirements();

        switch (_model.Type)
        {
            case TimedProcessType.Assignment:
                _briefSafetyReward.text = _model.AssignmentCase.SafetyPointsReward.ToString();
                _briefCashReward.text = _model.AssignmentCase.SoftCurrencyReward.ToString();
                _briefAssignmentRewardArea.SetActive(true);
                var assigment = Singleton<AssignmentCaseManager>.Instance.AssignmentCaseAssetsDatabase.DB[_model.AssignmentCase.Type];
                _windowIcon.sprite = assigment.CaseImage;
                // TimeLimit is multiplied by 60 before use as seconds. For example, 30 gives 1800
                // seconds.
                _timeText.text = TimeManager.GetHumanFormattedTimeSpan(TimeSpan.FromSeconds(_model.AssignmentCase.TimeLimit * 60), true);
                
                // The funnel event fires only while the tutorial step is below the map assignment
                // end step.
                if (Singleton<FTUEManager>.Instance.FtueStep < Constants.FTUE_MapAssignmentEndStep)
                {
                    Singleton<AnalyticsManager>.Instance.FTUEFunnelEvent(EFTUEFunnelStep.eStep43);
                }
                break;

            case TimedProcessType.Timegate:
                _windowIcon.enabled = false;
                // Timegate cases show no icon, and their reputation reward gets the replay
                // penalty.
                _briefRepReward.text = ApplyRetryPenalization(_model.TimegateCase.GetRewardReputation()).ToString();
                _briefTimegateRewardArea.SetActive(true);
                _timeText.text = _model.TaskProcess.GetTotalTimeText();
                break;

            default:
                break;
        }

        // The tray is opened last, after the slots have their indices and requirements.
        ShowTray();
    }

    /// <summary>
    /// Input is disabled for the whole sequence. Energy is taken first, and staff are committed
    /// only after the status bar animation wait.
    /// </summary>
    IEnumerator ProcessMinigameStart()
    {
        InputManager.Instance.DeactivateInput(false);

        // Remove energy cost
        string reason = _model.Type == TimedProcessType.Assignment ? $"{_model.AssignmentCase.ID} - {_model.Type.ToString()}" : $"{_model.TimegateCase.GetFullID()} - {_model.Type.ToString()}";
        // The cost is charged as a negative change. The reason string holds the case ID plus the
        // type name.
        Singleton<PlayerProfile>.Instance.ModifyEnergy(-(_model.Requirements.EnergyRequirement + _caseEnergyModifier), false, reason);
        // The anchor's world position is projected through the window canvas camera to a screen
        // point for the particle effect.
        Camera cam = _root.GetComponent<Canvas>().worldCamera;
        Vector3 screenProjection = RectTransformUtility.WorldToScreenPoint(cam, _energyAnchor.position);
        // The z value gives the screen point a depth for the world projection that follows.
        screenProjection.z = 100f;
        // The particle runs from the status bar's energy anchor to the window's energy anchor.
        Singleton<VFXManager>.Instance.ExecuteUIParticleSystem(
            VFX.VFXId.GlobalEnergyTarget,
            Singleton<VFXManager>.Instance.WorldProjectionThroughCamera(Singleton<StatusBarManager>.Instance.EnergyAnchorScreenProj),
            Singleton<VFXManager>.Instance.WorldProjectionThroughCamera(screenProjection), 1f);

        // Staff are assigned only after this wait, so a save in the middle never holds staff as
        // busy before the energy has been taken.
        yield return new WaitForSeconds(Singleton<StatusBarManager>.Instance.AnimationTime);

        // Only assign staff when resources are removed (in latest phase of the coroutine so we don't save incorrectly)
        List<string> staffAssigned = new List<string>();

        // Only filled required slots are committed. Each one's roster entry becomes Busy at task
        // level with a localized status message, and its UID is collected.
        for (int i = 0; i < _model.Requirements.StaffAmountRequirement; ++i)
        {
            if (!_uIStaffSlots[i].IsEmpty)
            {
                _uIStaffSlots[i].CurrentCard.Staff.RosterPointer.State = EStaffStatus.Busy;
                _uIStaffSlots[i].CurrentCard.Staff.RosterPointer.BusyLevel = EStaffBusyLevel.Task;
                _uIStaffSlots[i].CurrentCard.Staff.RosterPointer.StatusInfo = Applanga.GetString(Singleton<PlayerProfile>.Instance.TaskMessageKey, Singleton<PlayerProfile>.Instance.TaskMessageKey);
                staffAssigned.Add(_uIStaffSlots[i].CurrentCard.Staff.UID);
            }
        }

        switch (_model.Type)
        {
            case TimedProcessType.Assignment:
                // For assignments the UIDs go on the case, the case label starts the task,
                // TaskProcess is replaced with the case's task, and the window moves to Waiting.
                _model.AssignmentCase.StaffAssigned = staffAssigned;

                _model.AssignmentCaseLabel.StartTask();
                _model.TaskProcess = _model.AssignmentCase.GetAssigmentTask();
                ChangeWindowMode(TimedProcessWindowMode.Waiting);

                if (Singleton<FTUEManager>.Instance.FtueStep < Constants.FTUE_MapAssignmentEndStep)
                {
                    Singleton<AnalyticsManager>.Instance.FTUEFunnelEvent(EFTUEFunnelStep.eStep44);
                }
                break;

            case TimedProcessType.Timegate:
                // For timegates the UIDs go on the current TaskProcess before it may be replaced
                // below.
                _model.TaskProcess.AssignedStaffs = staffAssigned;

                // A start narrative plays only on a first run of the node. Its OnComplete handler,
                // ChangeState, then starts the task and switches to Waiting, so until then the
                // window stays in Briefing.
                if (!string.IsNullOrEmpty(_model.StartNarrative) && !Singleton<CaseBoardProgressionManager>.Instance.IsNodeCompleted(_model.TimegateCase.GetFullID()))
                {
                    NarrativeConfig narrativeConfig = Singleton<NarrativesManager>.Instance.GetNarrativeConfig(_model.StartNarrative, this).Clone();
                    narrativeConfig.OnComplete += ChangeState;
                    Singleton<NarrativesManager>.Instance.StartNarrative(narrativeConfig);
                    
                }
                else
                {
                    _model.TimegateCase.StartTask();
                    _model.TaskProcess = _model.TimegateCase.GetTimedTask();
                    ChangeWindowMode(TimedProcessWindowMode.Waiting);
                }

                // The funnel event for a CNAssignment fires whether or not the narrative played.
                CNAssignment cnAssignment = _model.TimegateCase as CNAssignment;
                if (cnAssignment != null && cnAssignment.funnelStep != EFTUEFunnelStep.eNone)
                {
                    Singleton<AnalyticsManager>.Instance.FTUEFunnelEvent(cnAssignment.funnelStep);
                }

                break;

            default:
                break;
        }

        // Input is restored once the mode change or narrative start has been issued.
        Singleton<InputManager>.Instance.ActivateInput();
    }

    /// <summary>
    /// Returns silently when CheckForEnergy fails. Otherwise the tray is closed and the start
    /// coroutine begins.
    /// </summary>
    public void StartTask()
    {
        if (!Singleton<PlayerProfile>.Instance.CheckForEnergy(_model.Requirements.EnergyRequirement + _caseEnergyModifier))
            return;

        HideTray();

        StartCoroutine(ProcessMinigameStart());
    }

    /// <summary>
    /// Waits one frame after the narrative completes, then starts the timegate task the same way as
    /// the no-narrative branch and switches to the end playlist.
    /// </summary>
    private IEnumerator ChangeState()
    {
        yield return null;

        _model.TimegateCase.StartTask();
        _model.TaskProcess = _model.TimegateCase.GetTimedTask();
        ChangeWindowMode(TimedProcessWindowMode.Waiting);
        MAAudioManager.Instance.ChangePlaylist(_narrativeEndAudio);
    }

    /// <summary>
    /// Shows the countdown, the rush price and the assigned staff portraits, plus the reward panel
    /// for the model's type.
    /// </summary>
    public void WaitingMode()
    {
        _waitingParent.SetActive(true);
        _briefingArea.SetActive(false);
        _waitingArea.SetActive(true);
        _claimArea.SetActive(false);

        // The rush price is derived from the whole seconds left, TotalSeconds, of the running
        // task.
        _rushValue.text = Singleton<GlobalConfigManager>.Instance.GoldNeededToRush(_model.TaskProcess.TimeLeft.TotalSeconds).ToString();

        // During the assignment tutorial, rushing is free and labelled as such.
        if(_model.Type == TimedProcessType.Assignment && Singleton<FTUEManager>.Instance.FtueStep < Constants.FTUE_MapAssignmentEndStep)
        {
            _rushValue.text = Applanga.GetString("Common.Free", "Free");
        }

        // Deactivate slots
        foreach (Transform slot in _assignedStaffSlots[0])
        {
            // Every portrait slot is hidden first, so that only as many as there are assigned UIDs
            // get shown again.
            slot.gameObject.SetActive(false);
        }

        // Activate used slots
        int slotIndex = 0;
        // Each UID shows the next child in order, and that child must contain a "StaffImage"
        // object with an Image.
        foreach (var staffUID in _model.TaskProcess.AssignedStaffs)
        {
            StaffMemberDatabase.StaffCard card = Singleton<PlayerProfile>.Instance.GetStaff(staffUID);

            Transform slot = _assignedStaffSlots[0].GetChild(slotIndex);
            slot.gameObject.SetActive(true);

            var image = slot.Find("StaffImage").GetComponent<Image>();
            image.sprite = card.CardImage;

            slotIndex++;
        }

        switch (_model.Type)
        {
            case TimedProcessType.Assignment:
                var assigment = Singleton<AssignmentCaseManager>.Instance.AssignmentCaseAssetsDatabase.DB[_model.AssignmentCase.Type];
                _windowBackground.sprite = assigment.BigCaseImageBackground;
                _waitSafetyReward.text = _model.AssignmentCase.SafetyPointsReward.ToString();
                _waitCashReward.text = _model.AssignmentCase.SoftCurrencyReward.ToString();
                _waitAssignmentRewardArea.SetActive(true);
                break;

            case TimedProcessType.Timegate:
                Timegate = Instantiate(_model.TimegateCase.GetAssignmentPrefab(), _timegateParent).GetComponent<AssignmentTimegateHelper>();
                // Lights the first floor(size × progress) timegate elements. For example, 10
                // elements at 0.37 progress light 3.
                Timegate.TurnOnUntil(Mathf.FloorToInt(Timegate.Size() * _model.TaskProcess.GetTimeNormalizedInTask(Singleton<TimeManager>.Instance.GetCurrentTime())));
                _windowBackground.enabled = false;
                _waitRepReward.text = ApplyRetryPenalization(_model.TimegateCase.GetRewardReputation()).ToString();
                _waitTimegateRewardArea.SetActive(true);
                break;

            default:
                break;
        }

        // Fills the time-left text at once instead of waiting for Update to see a seconds change.
        UpdateTimer();
    }

    public void UpdateTimer()
    {
        _currentTimeText.text = _model.TaskProcess.GetTimeLeftText();
    }

    /// <summary>
    /// During the assignment tutorial the confirmation popup is skipped and the rush is confirmed
    /// directly. Otherwise a hard-currency popup opens on top with ConfirmCallback as its confirm
    /// action.
    /// </summary>
    public void Rush()
    {
        if (_model.Type == TimedProcessType.Assignment && Singleton<FTUEManager>.Instance.FtueStep < Constants.FTUE_MapAssignmentEndStep)
        {
            ConfirmCallback();
        }
        else
        {
            HardCurrencyConfirmationPopupModel model = new HardCurrencyConfirmationPopupModel();
            model.msgKey = "TimedProcess.RushRequestMessage";
            model.HardCurrencyAmount = Singleton<GlobalConfigManager>.Instance.GoldNeededToRush(_model.TaskProcess.TimeLeft.TotalSeconds);
            model.onClose = null;
            model.onConfirm = ConfirmCallback;
            model.sceneIndex = SceneIndexEnum.HardCurrencyConfirmPopUp;
            SceneTransitionManager.Instance.AddScene(model.sceneIndex, (SceneModel)model, shouldAnimateIn: false, onTopOfCurrent: true);
        }
    }

    /// <summary>
    /// The price is checked and computed again at confirm time, so it reflects the time left when
    /// the player confirms, which can differ from the price shown in the popup.
    /// </summary>
    private void ConfirmCallback()
    {
        // When the player cannot pay, the current additive scene is closed before the
        // not-enough-currency popup is shown.
        if (!CanRush())
        {
            SceneTransitionManager.Instance.CloseCurrentAdditiveScene();
            StoreSceneController.DisplayNotEnoughHCPopUp();
            return;
        }

        int assignmentCost = Singleton<GlobalConfigManager>.Instance.GoldNeededToRush(_model.TaskProcess.TimeLeft.TotalSeconds);

        if (_model.Type == TimedProcessType.Assignment && Singleton<FTUEManager>.Instance.FtueStep < Constants.FTUE_MapAssignmentEndStep)
        {
            assignmentCost = 0;
        }

        // The cost is charged as a negative hard-currency change tagged as a rush purchase. The
        // tutorial cost of 0 still goes through this call.
        Singleton<PlayerProfile>.Instance.ModifyCurrency(ECurrencyTypes.eHardCurrency, -assignmentCost, skipBackend: false,
                                                   EGoldSources.eNone, ECashSources.eNone,
                                                   ECashProductPurchasable.eNone, EGoldProductPurchasable.eRushAssignmentCase);

        // Assignments rush through their case label, while timegates finish the task directly.
        switch (_model.Type)
        {
            case TimedProcessType.Assignment:
                _model.AssignmentCaseLabel.RushTask();
                break;

            case TimedProcessType.Timegate:
                _model.TaskProcess.FinishTask();
                break;

            default:
                break;
        }

        // Saves before the mode change so the finished task is stored.
        TimeManager.Instance.ForceSave();
        ChangeWindowMode(TimedProcessWindowMode.Claim);

        // In the tutorial the reward is claimed at once, and Claim closes the scene itself.
        // Otherwise only the popup scene is closed and the window shows Claim.
        if (_model.Type == TimedProcessType.Assignment && Singleton<FTUEManager>.Instance.FtueStep < Constants.FTUE_MapAssignmentEndStep)
        {
            Claim();
        }
        else
        {
            SceneTransitionManager.Instance.CloseCurrentAdditiveScene();
        }        
    }

    /// <summary>
    /// True when the current hard currency covers the rush price. In the assignment tutorial the
    /// price is 0.
    /// </summary>
    private bool CanRush()
    {
        int assignmentCost = Singleton<GlobalConfigManager>.Instance.GoldNeededToRush(_model.TaskProcess.TimeLeft.TotalSeconds);

        if (_model.Type == TimedProcessType.Assignment && Singleton<FTUEManager>.Instance.FtueStep < Constants.FTUE_MapAssignmentEndStep)
        {
            assignmentCost = 0;
        }

        if (Singleton<PlayerProfile>.Instance.HardC < assignmentCost)
            return false;

        return true;
    }

    /// <summary>
    /// Mirrors WaitingMode with the claim panels and the second portrait parent, and shows a zero
    /// time span as the elapsed end.
    /// </summary>
    public void ClaimMode()
    {
        _waitingParent.SetActive(true);
        _briefingArea.SetActive(false);
        _waitingArea.SetActive(false);
        _claimArea.SetActive(true);

        _timeEndedText.text = TimeManager.GetHumanFormattedTimeSpan(new TimeSpan(0), true);

        // Deactivate slots
        foreach (Transform slot in _assignedStaffSlots[1])
        {
            slot.gameObject.SetActive(false);
        }

        // Activate used slots
        int slotIndex = 0;
        foreach (var staffUID in _model.TaskProcess.AssignedStaffs)
        {
            StaffMemberDatabase.StaffCard card = Singleton<PlayerProfile>.Instance.GetStaff(staffUID);

            Transform slot = _assignedStaffSlots[1].GetChild(slotIndex);
            slot.gameObject.SetActive(true);

            var image = slot.Find("StaffImage").GetComponent<Image>();
            image.sprite = card.CardImage;

            slotIndex++;
        }

        switch (_model.Type)
        {
            case TimedProcessType.Assignment:
                _claimAssignmentRewardArea.SetActive(true);
                _claimSafetyReward.text = _model.AssignmentCase.SafetyPointsReward.ToString();
                _claimCashReward.text = _model.AssignmentCase.SoftCurrencyReward.ToString();
                var assigment = Singleton<AssignmentCaseManager>.Instance.AssignmentCaseAssetsDatabase.DB[_model.AssignmentCase.Type];
                _windowBackground.sprite = assigment.BigCaseImageBackground;
                break;

            case TimedProcessType.Timegate:
                // The timegate instance from Waiting is reused if one exists.
                if (Timegate == null)
                    Timegate = Instantiate(_model.TimegateCase.GetAssignmentPrefab(), _timegateParent).GetComponent<AssignmentTimegateHelper>();

                // Progress is read at claim time.
                Timegate.TurnOnUntil(Mathf.FloorToInt(Timegate.Size() * _model.TaskProcess.GetTimeNormalizedInTask(Singleton<TimeManager>.Instance.GetCurrentTime())));
                _windowBackground.enabled = false;
                _claimRepReward.text = ApplyRetryPenalization(_model.TimegateCase.GetRewardReputation()).ToString();
                _claimTimegateRewardArea.SetActive(true);
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Grants the rewards and closes the window for assignments. For timegates it completes the
    /// node and opens the tally screen, optionally followed by an end narrative.
    /// </summary>
    public void Claim()
    {
        switch (_model.Type)
        {
            case TimedProcessType.Assignment:

                int ftueStep = Singleton<FTUEManager>.Instance.FtueStep;
                // The tutorial is advanced before the check, so the event fires when the new step
                // is at or below the end step.
                Singleton<FTUEManager>.Instance.StepFtue();

                if (Singleton<FTUEManager>.Instance.FtueStep <= Constants.FTUE_MapAssignmentEndStep)
                {
                    Singleton<AnalyticsManager>.Instance.FTUEFunnelEvent(AnalyticsSystem.EFTUEFunnelStep.eStep45);
                }

                // Staff are set to Resting and credited with the solved case before the UID list
                // is cleared. SolveCase must run before Clear, or it would receive no staff.
                _model.AssignmentCase.StaffAssigned.ForEach(p => Singleton<PlayerProfile>.Instance.SetStaffState(p, EStaffStatus.Resting, EStaffBusyLevel.None));
                Singleton<PlayerProfile>.Instance.SolveCase(_model.AssignmentCase.StaffAssigned.ToArray(), GameCase.StaffCaseType.Case);
                _model.AssignmentCase.StaffAssigned.Clear();

                // The soft-currency and safety-point rewards are the values that were shown in the
                // briefing, without any retry penalty. Safety points go to the latest active
                // district.
                Singleton<PlayerProfile>.Instance.ModifyCurrency(ECurrencyTypes.eSoftCurrency, _model.AssignmentCase.SoftCurrencyReward, false,
                                                   EGoldSources.eNone, ECashSources.eAssignmentReward,
                                                   ECashProductPurchasable.eNone, EGoldProductPurchasable.eNone);

                Singleton<PlayerProfile>.Instance.AddSafetyPoints(Singleton<PlayerProfile>.Instance.LatestActiveDistrict, _model.AssignmentCase.SafetyPointsReward);

                _model.AssignmentCaseLabel.RemoveTask();

                // District updates run only when a districts handler is present in the scene.
                Singleton<HeadquartersManager>.Instance.OnNewCrimeSolved(true);

                if (DistrictsHandler.Instance != null)
                {
                    DistrictsHandler.Instance.OnNewCaseSolved();
                    DistrictsHandler.Instance.RefreshDistricts();
                    DistrictsHandler.Instance.RefreshDistrictsUnlockStatuses();
                }

                Singleton<AnalyticsManager>.Instance.SafetyPointsEarntEvent(ESafetyPointsSources.eAssignmentReward, _model.AssignmentCase.SafetyPointsReward);
                Singleton<AnalyticsManager>.Instance.AssignmentCompletedEvent(_model.AssignmentCase.ID);

                // Police station mission progression
                Singleton<PoliceStationManager>.Instance.AddMissionProgressToCurrentDistrict(EMissionTypes.eAssignments, 1f);

                // Progress is saved to storage before the window is hidden and the scene closed.
                Singleton<SaveDataManager>.Instance.Flush();

                HideWindow();
                SceneTransitionManager.Instance.CloseCurrentAdditiveScene();
                break;

            case TimedProcessType.Timegate:
                // A fresh timegate instance is built at the current progress for the tally screen.
                Timegate = Instantiate(_model.TimegateCase.GetAssignmentPrefab(), _timegateParent).GetComponent<AssignmentTimegateHelper>();
                Timegate.TurnOnUntil(Mathf.FloorToInt(Timegate.Size() * _model.TaskProcess.GetTimeNormalizedInTask(Singleton<TimeManager>.Instance.GetCurrentTime())));

                // The current step is completed before the node itself, and then the case's own
                // Claim runs.
                Singleton<CaseBoardProgressionManager>.Instance.CompleteNodeStep(_model.TimegateCase.GetFullID(), _model.TimegateCase.GetCurrentStepIndex());
                Singleton<CaseBoardProgressionManager>.Instance.CompleteNode(_model.TimegateCase.GetFullID());

                _model.TimegateCase.Claim();

                // The end narrative is considered only when it is configured and the node has just
                // been completed. In that case the tally's OnComplete plays it, and the
                // narrative's completion runs OnCompleteCoroutine, so the window stays open until
                // then.
                if (!string.IsNullOrEmpty(_model.EndNarrative) && Singleton<CaseBoardProgressionManager>.Instance.IsNodeJustCompleted(_model.TimegateCase.GetFullID()))
                {
                    // The tally receives its own Instantiate copy of the timegate object.
                    SimplifiedTallySceneModel model = new SimplifiedTallySceneModel()
                    {
                        Node = _model.TimegateCase,
                        IsReplay = false,
                        OnComplete = () =>
                        {
                            NarrativeConfig narrativeConfig = Singleton<NarrativesManager>.Instance.GetNarrativeConfig(_model.EndNarrative, this).Clone();
                            narrativeConfig.OnComplete += OnCompleteCoroutine;
                            Singleton<NarrativesManager>.Instance.StartNarrative(narrativeConfig);
                            
                        },
                        Timegate = Instantiate(Timegate.gameObject)
                    };
                    TallyManagerModel tallySceneModel = new TallyManagerModel();
                    tallySceneModel.sceneIndex = SceneIndexEnum.TaskTallyScreen;
                    tallySceneModel.TallyModel = model;
                    tallySceneModel.TallyType = TallyManager.TallyType.Assignment;

                    SceneTransitionManager.Instance.AddScene(SceneIndexEnum.TaskTallyScreen, tallySceneModel, shouldAnimateIn: false, onTopOfCurrent: true);
                    Singleton<SaveDataManager>.Instance.Flush();
                }
                else
                {
                    // Without an end narrative the tally is marked as a replay when the node was
                    // not just completed, and the window closes immediately along with the
                    // additive scene tied to the model.
                    SimplifiedTallySceneModel model = new SimplifiedTallySceneModel()
                    {
                        Node = _model.TimegateCase,
                        IsReplay = !Singleton<CaseBoardProgressionManager>.Instance.IsNodeJustCompleted(_model.TimegateCase.GetFullID()),
                        OnComplete = null,
                        Timegate = Instantiate(Timegate.gameObject)
                    };
                    TallyManagerModel tallySceneModel = new TallyManagerModel();
                    tallySceneModel.sceneIndex = SceneIndexEnum.TaskTallyScreen;
                    tallySceneModel.TallyModel = model;
                    tallySceneModel.TallyType = TallyManager.TallyType.Assignment;
                    SceneTransitionManager.Instance.AddScene(SceneIndexEnum.TaskTallyScreen, tallySceneModel, shouldAnimateIn: false, onTopOfCurrent: true);
                    Singleton<SaveDataManager>.Instance.Flush();

                    HideWindow();
                    SceneTransitionManager.Instance.CloseAdditiveSceneBySceneModel(_model);
                }
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Waits one frame after the end narrative finishes, then hides the window and reloads the
    /// current scene.
    /// </summary>
    private IEnumerator OnCompleteCoroutine()
    {
        yield return null;

        HideWindow();
        SceneTransitionManager.Instance.ReloadCurrentScene();
    }

    /// <summary>
    /// Per-frame work happens only in Waiting mode.
    /// </summary>
    void Update()
    {
        switch (_currentMode)
        {
            case TimedProcessWindowMode.Waiting:
                // Switching to Claim changes _currentMode, so from the next frame on this block
                // stops. The refresh below can still run in the same frame.
                if (_model.TaskProcess.TimeLeft <= TimeSpan.Zero)
                    ChangeWindowMode(TimedProcessWindowMode.Claim);

                // HaveSecondsChanged limits the timer, timegate and price refresh to frames where
                // the displayed seconds change.
                if (_model.TaskProcess.IsRunning() && _model.TaskProcess.HaveSecondsChanged())
                {
                    UpdateTimer();

                    switch (_model.Type)
                    {
                        case TimedProcessType.Assignment:
                            break;

                        case TimedProcessType.Timegate:
                            Timegate.TurnOnUntil(Mathf.FloorToInt(Timegate.Size() * _model.TaskProcess.GetTimeNormalizedInTask(Singleton<TimeManager>.Instance.GetCurrentTime())));
                            break;

                        default:
                            break;
                    }

                    // The rush price falls as time runs down, and the tutorial "Free" label
                    // overrides it as in WaitingMode.
                    _rushValue.text = Singleton<GlobalConfigManager>.Instance.GoldNeededToRush(_model.TaskProcess.TimeLeft.TotalSeconds).ToString();

                    if (_model.Type == TimedProcessType.Assignment && Singleton<FTUEManager>.Instance.FtueStep < Constants.FTUE_MapAssignmentEndStep)
                    {
                        _rushValue.text = Applanga.GetString("Common.Free", "Free");
                    }
                }
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// The setup action runs before the mode is stored, so during setup _currentMode still holds
    /// the previous mode.
    /// </summary>
    void ChangeWindowMode(TimedProcessWindowMode nextMode)
    {
        StateSetup[(int)nextMode]();
        _currentMode = nextMode;
    }
}
