/*
 * Drives the briefing before a minigame. ShowWindow reads the step index, narrative IDs, title and
 * description keys and an optional minigame config from args, sizes the staff slots to the node's
 * requirement and opens the staff tray. Each staff pick goes through SelectStaffMember, and
 * CheckRequirements then recomputes the hint, score and reputation modifiers and refreshes their
 * display. LoadMinigame checks the player's energy. ProcessMinigameStart spends that energy with a
 * particle effect and can play an intro narrative. LoadMinigameInstance writes the modifiers to
 * the player profile, rests the assigned staff and loads the minigame scene with a model built for
 * the case board, the district map or the archive.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using NarrativesSystem;
using LeaderboardSystem;
using AnalyticsSystem;
using SceneManagement;
using StaffSystem;
using InputSystem;
using ParticleVFX;
using ArchiveSystem;
using ApplangaSDK.Unity;
using static MinigameSceneModel;
using static ParticleVFX.VFX;


public class MGBriefingWindowHandler : Singleton<MGBriefingWindowHandler>, ICaseBoardWindowHandler, IBriefingWindowHandler
{
    /// <summary>
    /// Set in ShowWindow and read by the slot, tray and load methods, which all expect it to be
    /// non-null.
    /// </summary>
    private CNMinigame m_Node = null;
    /// <summary>
    /// Slots past m_StaffAmountRequirement are hidden, and the selection, check and load loops skip
    /// them. The array must be at least as long as that requirement.
    /// </summary>
    [SerializeField]
    private StaffSlotHandler[] m_UIStaffSlots = null;

    /// <summary>
    /// Recomputed by CheckRequirements from the staff in the filled slots. The energy modifier is
    /// only ever reset to 0, so the energy cost equals the node's energy requirement.
    /// </summary>
    private int m_CaseEnergyModifier = 0;
    private int m_CaseHintsModifier = 0;
    /// <summary>
    /// Each CheckRequirements starts this at 1.0 and adds each staff member's ReputationMultiplier
    /// minus 1, so bonuses add rather than multiply: staff with 1.2 and 1.1 give 1.3.
    /// </summary>
    private float m_CaseRepMultiplierModifier = 0f;
    /// <summary>
    /// A plain sum of the staff ScoreMultiplier values; it is truncated to int when written to the
    /// profile.
    /// </summary>
    private float m_CaseScoreMultiplierModifier = 0f;

    [SerializeField]
    private Button StartButton = null;
    [SerializeField]
    private Text WindowTitle = null;
    [SerializeField]
    private Text WindowDescription = null;

    [Header("Staff Values")]
    [SerializeField]
    private Text UICaseEnergy = null;
    [SerializeField]
    private Text UICaseHints = null;
    [SerializeField]
    private Animator UICaseHintsIcon = null;
    [SerializeField]
    private Text UIScoreMultiplier = null;
    [SerializeField]
    private Animator UIScoreMultiplierIcon = null;
    [SerializeField]
    private Text UIRepMultiplier = null;
    [SerializeField]
    private Animator UIRepMultiplierIcon = null;
    /// <summary>
    /// Parent of the reputation label. It is looked up in onAwake and hidden whenever no reputation
    /// bonus applies.
    /// </summary>
    private GameObject UIRepParent = null;

    /// <summary>
    /// Intro narrative played before the minigame; an empty value makes the minigame load straight
    /// away.
    /// </summary>
    private string m_NarrativeID = string.Empty;
    /// <summary>
    /// Passed into the minigame scene model; SetEndNarrative can replace it after ShowWindow.
    /// </summary>
    private string m_EndNarrativeID = string.Empty;

    private string m_WindowTitleID = string.Empty;
    private string m_WindowDescriptionID = string.Empty;

    [SerializeField]
    private string m_ChangeButtonTextID = "Change";

    /// <summary>
    /// These are only defaults, because ShowWindow overwrites both from the node's requirements.
    /// </summary>
    private int m_BaseCaseEnergy = 75;
    private int m_StaffAmountRequirement = 2;

    /// <summary>
    /// Replaced only when ShowWindow receives a sixth argument; otherwise the config from an
    /// earlier opening remains.
    /// </summary>
    private MinigameSceneModel.RCGMinigameConfig m_MinigameConfig = null;

    [Header("VFX")]
    [SerializeField]
    private RectTransform _energyAnchor;

    [Header("Leaderboard")]
    [SerializeField]
    private GameObject _leaderboardHandlerPrefab = null;
    [SerializeField]
    private Transform _leaderboardContainer = null;

    private GameObject _root;

    private GameObject _leaderboardInstance = null;

    /// <summary>
    /// Set to true after the first ProcessMinigameStart and never cleared in this class, so later
    /// LoadMinigame calls on this instance return early.
    /// </summary>
    private bool _alreadyStarted = false;

    /// <summary>
    /// Step index taken from args[0]; it stays -1 until the first ShowWindow.
    /// </summary>
    private int _currentNodeStepIndex = -1;

    protected override void onAwake()
    {
        _root = transform.GetChild(0).gameObject;
        HideWindow();
        // Cached so that CheckRequirements can show or hide the whole reputation group.
        UIRepParent = UIRepMultiplier.transform.parent.gameObject;
    }

    //called when the case board window is opened
    public void ShowWindow(CaseNode origin, params object[] args)
    {
        _root.SetActive(true);

        // When a leaderboard prefab is set, any earlier instance is destroyed and a new one is
        // created under the container, so reopening replaces the leaderboard instead of stacking
        // another.
        if(_leaderboardHandlerPrefab != null)
        {
            if (_leaderboardInstance != null)
                Destroy(_leaderboardInstance);
            GameObject leaderboardHandler = Instantiate(_leaderboardHandlerPrefab, _leaderboardContainer);
            _leaderboardInstance = leaderboardHandler;
            leaderboardHandler.GetComponent<LeaderboardHandler>().Init("ARCHIVE_LB", ArchiveManager.Instance.CurrentArchiveSceneID, true, false, 4);
        }

        m_Node = ((CNMinigame)origin);

        // Layout of args: 0 is the step index (int), 1 the intro narrative ID, 2 the end narrative
        // ID, 3 the title key, 4 the description key, and an optional 5 the minigame config. The
        // casts need at least five entries of these types.
        _currentNodeStepIndex = (int)args[0];
        m_NarrativeID = (string)args[1];
        m_EndNarrativeID = (string)args[2];
        m_WindowTitleID = (string)args[3];
        m_WindowDescriptionID = (string)args[4];
        if (args.Length >= 6)
            m_MinigameConfig = (MinigameSceneModel.RCGMinigameConfig)args[5];

        m_StaffAmountRequirement = m_Node.Requirements.StaffAmountRequirement;
        m_BaseCaseEnergy = m_Node.Requirements.EnergyRequirement;

        // A node without explicit slot requirements gets one unrestricted requirement per required
        // staff member. This adds to the node's own list, so later openings skip the step once at
        // least one entry has been added.
        if (m_Node.Requirements.SlotsRequirements.Count == 0)
        {
            for (int i = 0; i < m_Node.Requirements.StaffAmountRequirement; i++)
                m_Node.Requirements.SlotsRequirements.Add(new StaffRequirement() { LevelRequirement = 0, TypeRequirement = EStaffType.None });
        }

        for (int i = 0; i < m_UIStaffSlots.Length; i++)
        {
            m_UIStaffSlots[i].gameObject.SetActive(i < m_StaffAmountRequirement);
            m_UIStaffSlots[i].SlotIndex = i;
            // ElementAtOrDefault returns null for slots past the requirement list, and
            // SelectStaffMember treats a null requirement as accepting any staff type.
            m_UIStaffSlots[i].SlotRequirement = m_Node.Requirements.SlotsRequirements.ElementAtOrDefault(i);
        }

        ShowTray();

        WindowTitle.text = Applanga.GetString(m_WindowTitleID, m_WindowTitleID);
        string descriptionString = Applanga.GetString(m_WindowDescriptionID, m_WindowDescriptionID);
        // The player's name and the current consultant info are inserted into the description
        // text.
        WindowDescription.text = NarrativeTextPrinter.InsertConsultantInfo(descriptionString, PlayerProfile.Instance.PlayerName, AssignmentCaseManager.Instance.CurrentConsultantInfo);

        // Runs after the slots and tray are set up, so the modifier display reflects any staff
        // still sitting in the slots.
        CheckRequirements();

        CaseBoardSceneController.OnOpenWindowCount();
    }

    public void ShowWindow(IAssigment orginNode, params object[] args)
    {

    }

    public void HideWindow()
    {
        //clear staff selected, triggers sparkle ends, remove some lags
        ClearStaffSelected();

        HideTray();
        _root.SetActive(false);

        CaseBoardSceneController.OnCloseWindowCount();
    }

    public void SetEndNarrative(string narrativeID)
    {
        m_EndNarrativeID = narrativeID;
    }

    public void LoadMinigame()
    {
        //if the minigame was already started, this is called again, as there could be more than one window for a single minigame on a case
        //just return
        if (_alreadyStarted)
            return;

        // The cost is the base requirement plus the modifier. If the player lacks that energy, the
        // call returns and leaves input untouched.
        if (!PlayerProfile.Instance.CheckForEnergy(m_BaseCaseEnergy + m_CaseEnergyModifier))
            return;

        // Input stays off until ProcessMinigameStart has spent the energy and either loaded the
        // minigame or started the intro narrative.
        InputManager.Instance.DeactivateInput();
        HideTray();
        StartCoroutine(ProcessMinigameStart());
    }

    private IEnumerator ProcessMinigameStart()
    {
        // Energy is deducted, with the particle effect between the status bar energy anchor and
        // this window's energy anchor, only when a StatusBarManager exists.
        if(StatusBarManager.Instance != null)
        {
            Camera cam = _root.GetComponent<Canvas>().worldCamera;
            Vector3 screenProjection = RectTransformUtility.WorldToScreenPoint(cam, _energyAnchor.position);
            // Fixed depth given to the screen point before it is projected into the world for the
            // effect.
            screenProjection.z = 100.0f;

            PlayerProfile.Instance.ModifyEnergy(-(m_BaseCaseEnergy + m_CaseEnergyModifier), false, m_Node.FullNodeID);

            VFXManager.Instance.ExecuteUIParticleSystem(VFXId.GlobalEnergyTarget,
            VFXManager.Instance.WorldProjectionThroughCamera(StatusBarManager.Instance.EnergyAnchorScreenProj),
            VFXManager.Instance.WorldProjectionThroughCamera(screenProjection));

            // Waits for the status bar animation time before going on.
            yield return new WaitForSeconds(StatusBarManager.Instance.AnimationTime);
        }

        if (string.IsNullOrEmpty(m_NarrativeID))
        {
            // Without an intro narrative the minigame load is awaited here; otherwise it runs when
            // the cloned narrative completes.
            yield return LoadMinigameInstance();
        }
        else
        {
            //config is modified it must be a build (not reference) of the original config.
            NarrativeConfig trialIntroConfig = NarrativesManager.Instance.GetNarrativeConfig(m_NarrativeID, this).Clone();
            trialIntroConfig.OnComplete += LoadMinigameInstance;
            NarrativesManager.Instance.StartNarrative(trialIntroConfig, -1, true, null);
        }

        _alreadyStarted = true;

        InputManager.Instance.ActivateInput();

        yield return null;
    }

    public IEnumerator LoadMinigameInstance()
    {
        // Waits one frame before the modifiers are written and the scene loads.
        yield return null;

        // Writes the slot-derived modifiers into the player profile for the minigame. The score
        // multiplier is truncated, so 2.5 becomes 2.
        PlayerProfile.Instance.Modifiers.ReputationMultiplier = m_CaseRepMultiplierModifier;
        PlayerProfile.Instance.Modifiers.ScoreMultiplier = (int)m_CaseScoreMultiplierModifier;
        PlayerProfile.Instance.Modifiers.HintsGranted = m_CaseHintsModifier;

        List<string> staffAssignedIds = new List<string>();
        // Each filled required slot has its staff member set to Resting and its UID passed to the
        // minigame model.
        for (int i = 0; i < m_StaffAmountRequirement; i++)
        {
            if (!m_UIStaffSlots[i].IsEmpty)
            {
                PlayerProfile.Instance.SetStaffState(m_UIStaffSlots[i].CurrentCard.Staff.UID, StaffSystem.EStaffStatus.Resting, EStaffBusyLevel.None);
                staffAssignedIds.Add(m_UIStaffSlots[i].CurrentCard.Staff.UID);
            }
        }

        EFTUEFunnelStep minigameFunnelStep = EFTUEFunnelStep.eNone;
        if (m_Node != null)
            minigameFunnelStep = m_Node.funnelStep;

        MinigameSceneModel model;
        // With no case board handler, a district-map node gets a formatted case name, the fixed
        // values 0 and 1 where the case board passes completed and total minigames, and no clues.
        // Any other node is built as an archive run with the node's clues and step index.
        if (CaseBoardNodesHandler.Instance == null)
        {
            if (m_Node.TriggerFromDistrictMap)
            {
                model = new MinigameSceneModel(RCGCaseDetailName.GetFormattedName("{0:X}", m_Node.FullNodeID),
                    SceneTransitionManager.Instance.CurrentSceneController.GetSceneModel(), 0f, 1f,
                    m_Node.FullNodeID, m_EndNarrativeID, null, false, 0, m_MinigameConfig, minigameFunnelStep, EFTUEFunnelStep.eNone, null, true);
                model.IsArchive = false;
            }
            else
            {
                model = new MinigameSceneModel("caseName",
                    SceneTransitionManager.Instance.CurrentSceneController.GetSceneModel(), 0f, 0f,
                    m_Node.FullNodeID, m_EndNarrativeID, m_Node.GetCluesList(), false, _currentNodeStepIndex, m_MinigameConfig, minigameFunnelStep, EFTUEFunnelStep.eNone);
                model.IsArchive = true;
            }
        }
        else
        {
            // On the case board the model carries the case name key and the completed and total
            // minigame counts. Its flag is true when the node is already completed or the step
            // index is above 0.
            model = new MinigameSceneModel(CaseBoardNodesHandler.Instance.caseNameKey,
                SceneTransitionManager.Instance.CurrentSceneController.GetSceneModel(),
                CaseBoardNodesHandler.Instance.CompletedMinigames, CaseBoardNodesHandler.Instance.TotalMinigames,
                m_Node.FullNodeID, m_EndNarrativeID, m_Node.GetCluesList(), CaseBoardProgressionManager.Instance.IsNodeCompleted(m_Node.FullNodeID) || _currentNodeStepIndex > 0, _currentNodeStepIndex,
                m_MinigameConfig, minigameFunnelStep, EFTUEFunnelStep.eNone, m_Node.Requirements);
        }

        model.TallyCluePath = m_Node.TallyCluePath;

        // The node's scene index is set on the model and also used to load the scene.
        model.sceneIndex = m_Node.MGScene;
        model.AssignedStaff = staffAssignedIds.ToArray();

        SceneTransitionManager.Instance.LoadScene(m_Node.MGScene, model);
    }

    /// <summary>
    /// Handles a tap on a staff card. A card already in a slot is removed. Otherwise the card goes
    /// into the tray's selected slot if one is set, or into a slot found by scanning the required
    /// slots.
    /// </summary>
    public void SelectStaffMember(StaffCardController card)
    {
        var curSlot = StaffTrayWindowHandler.Instance.SelectedSlot;

        if (IsStaffSelected(card.Staff.UID))
        {
            // First cannot fail here, because IsStaffSelected has just found a filled slot with
            // this UID.
            var slot = m_UIStaffSlots.First(p => !p.IsEmpty && p.CurrentCard.Staff.UID == card.Staff.UID);
            slot.ClearStaff(true);

            CheckRequirements();

            return;
        }

        if (curSlot != null)
        {
            // The card being replaced is unmarked in the tray before the new card is placed and
            // marked.
            if (!curSlot.IsEmpty)
                StaffTrayWindowHandler.Instance.SetStaffAsSelected(curSlot.CurrentCard, false);

            m_UIStaffSlots[curSlot.SlotIndex].StaffSelected(card, Applanga.GetString(m_ChangeButtonTextID, m_ChangeButtonTextID));//set as selected
            StaffTrayWindowHandler.Instance.SetStaffAsSelected(curSlot.CurrentCard, true);
        }
        else
        {
            // The scan stops at the first empty slot. Until it reaches one, it keeps the last
            // filled slot whose requirement is null, None or matches the card's type, so the card
            // replaces that staff member. Example: slot 0 requires type A and slot 1 None, both
            // are filled, and a type B card goes to slot 1.
            for (int i = 0; i < m_StaffAmountRequirement; i++)
            {
                if (m_UIStaffSlots[i].IsEmpty)
                {
                    curSlot = m_UIStaffSlots[i];
                    break;
                }

                if (m_UIStaffSlots[i].SlotRequirement == null
                    || m_UIStaffSlots[i].SlotRequirement.TypeRequirement == card.Staff.Type
                    || m_UIStaffSlots[i].SlotRequirement.TypeRequirement == StaffSystem.EStaffType.None)
                {
                    curSlot = m_UIStaffSlots[i];
                }
            }

            // If no slot fits, curSlot stays null and the selection is ignored.
            if (curSlot == null)
                return;

            if (!curSlot.IsEmpty)
                StaffTrayWindowHandler.Instance.SetStaffAsSelected(curSlot.CurrentCard, false);

            curSlot.StaffSelected(card, Applanga.GetString(m_ChangeButtonTextID, m_ChangeButtonTextID));
            StaffTrayWindowHandler.Instance.SetStaffAsSelected(curSlot.CurrentCard, true);
        }

        // After SelectedSlot is cleared, the next pick uses the scan unless the tray sets a slot
        // again. The tray closes once every required slot is filled.
        CheckRequirements();
        StaffTrayWindowHandler.Instance.SelectedSlot = null;

        if (AreAllSlotsSelected())
            HideTray();
    }

    public bool IsStaffSelected(string id)
    {
        // Checks every slot, including hidden ones past the requirement.
        return m_UIStaffSlots.Any(s => !s.IsEmpty && s.CurrentCard.Staff.UID == id);
    }

    public void SetActive(bool isActive)
    {
        _root.SetActive(isActive);
    }

    /// <summary>
    /// True when every required slot is filled; with a requirement of 0 it returns true.
    /// </summary>
    public bool AreAllSlotsSelected()
    {
        bool areSlotsSelected = true;
        for (int i = 0; i < m_StaffAmountRequirement; i++)
        {
            areSlotsSelected &= !m_UIStaffSlots[i].IsEmpty;
        }
        return areSlotsSelected;
    }

    public void ShowTray()
    {
        // Opens the tray for this handler with the node's requirements, then marks the cards
        // already in the required slots as selected.
        StaffTrayWindowHandler.Instance.ShowWindow(this, m_Node.Requirements);

        for (int i = 0; i < m_StaffAmountRequirement; i++)
        {
            if (m_UIStaffSlots[i].IsEmpty == false)
                StaffTrayWindowHandler.Instance.SetStaffAsSelected(m_UIStaffSlots[i].CurrentCard, true);
        }
    }

    public void HideTray()
    {
        if (StaffTrayWindowHandler.Instance != null)
            StaffTrayWindowHandler.Instance.HideWindow();
    }

    /// <summary>
    /// Recomputes all modifiers from scratch from the filled required slots, then refreshes the
    /// labels and icon triggers. Example: hints 1 and 0, score multipliers 1 and 1, and reputation
    /// 1.25 and 1.0 give +1 hints, x2 score and a holder of 0.25 shown as +25%.
    /// </summary>
    private void CheckRequirements()
    {
        bool staffReqMet = true;

        m_CaseEnergyModifier = 0;
        m_CaseHintsModifier = 0;
        m_CaseRepMultiplierModifier = 1.0f;
        m_CaseScoreMultiplierModifier = 0;

        float repMultiplierHolder = 0f;

        for (int i = 0; i < m_StaffAmountRequirement; i++)
        {
            if (m_UIStaffSlots[i].IsEmpty)
                continue;

            m_CaseHintsModifier += m_UIStaffSlots[i].CurrentCard.Staff.HintsGranted;
            m_CaseScoreMultiplierModifier += m_UIStaffSlots[i].CurrentCard.Staff.ScoreMultiplier;
            repMultiplierHolder += (m_UIStaffSlots[i].CurrentCard.Staff.ReputationMultiplier - 1.0f);
        }

        m_CaseRepMultiplierModifier += repMultiplierHolder;

        StartButton.interactable = staffReqMet;
        UICaseEnergy.text = string.Format("{0}", m_BaseCaseEnergy + m_CaseEnergyModifier);

        bool hintsActive = m_CaseHintsModifier > 0;
        // The score label shows only when the sum is above 1.0, so one staff member with
        // multiplier 1 shows nothing while two show x2.
        bool scoreActive = m_CaseScoreMultiplierModifier > 1.0f;
        bool repActive = repMultiplierHolder > 0f;

        UICaseHintsIcon.SetTrigger(hintsActive ? "active" : "off");
        UIScoreMultiplierIcon.SetTrigger(scoreActive ? "active" : "off");
        UIRepMultiplierIcon.SetTrigger(repActive ? "active" : "off");

        UICaseHints.text = hintsActive ? "+" + m_CaseHintsModifier : string.Empty;
        UIScoreMultiplier.text = scoreActive ? "x" + m_CaseScoreMultiplierModifier : string.Empty;

        UIRepParent.SetActive(repActive);
        // The format {0:#0%} multiplies by 100 and rounds to a whole percent, so 0.25 becomes
        // +25%.
        UIRepMultiplier.text = repActive ? string.Format("+{0:#0%}", repMultiplierHolder) : string.Empty;
    }

	/// <summary>
	/// Empties every slot in the array, including hidden ones, passing true to ClearStaff.
	/// </summary>
	public void ClearStaffSelected()
	{
		foreach (StaffSlotHandler slot in m_UIStaffSlots)
		{
			slot.ClearStaff(true);
		}
	}
}
