/*
 * Base case-board node for minigames. It holds the minigame scene, requirements, window text ids
 * and entry and exit narratives. On click it resets its requirements to global defaults and opens
 * the briefing window. Narratives are passed to the window only after
 * ToggleNarrativeMustShow(true); subclasses override the click to pass their own data.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using StaffSystem;
using NarrativesSystem;

public class CNMinigame : CaseNode
{
    [Header("Minigame Properties")]
    [EnumSearch(typeof(SceneManagement.SceneIndexEnum))]
    public SceneManagement.SceneIndexEnum MGScene;
    public bool CheckOptOut;
    [Tooltip("Clue type to be shown in the tally screen")]
    [AssetPath(true, false)]
    public string TallyCluePath;

    [Header("Requirements")]
    public StaffAndClueRequirement Requirements;

    [Header("Funnel Step")]
    public AnalyticsSystem.EFTUEFunnelStep funnelStep;

    [Header("Minigame Window Properties")]
    public string windowTitleID = string.Empty;
    public string windowDescriptionID = string.Empty;
    public int CaseReputationMultiplier = 1;

    [HideInInspector]
    public bool TriggerFromDistrictMap;

    private Transform _censoredMarker;

    /// <summary>
    /// False by default, so clicks send empty narrative ids until ToggleNarrativeMustShow enables
    /// them.
    /// </summary>
    protected bool _showNarrative;

    [SerializeField]
    [NarrativeField]
    protected string _entryNarrativeID = string.Empty;
    [NarrativeField]
    public string exitNarrativeID = string.Empty;


    protected override void ClickNode ()
    {
        InitializeRequirements();

        CaseWindowSceneModel model = new CaseWindowSceneModel(SceneManagement.SceneIndexEnum.MGBriefingWindow);
        model.origin = this;
        model.currentNodeStepIndex = -1;
        model.narrativeID = this._showNarrative ? this._entryNarrativeID : string.Empty;
        model.endNarrativeID = this._showNarrative ? this.exitNarrativeID : string.Empty;
        model.windowTitleID = windowTitleID;
        model.windowDescriptionID = windowDescriptionID;

        SceneManagement.SceneTransitionManager.Instance.AddScene(SceneManagement.SceneIndexEnum.MGBriefingWindow, model, false, false, true);
    }

    private void InitializeRequirements()
    {
        // A new requirement object replaces the serialized one on every click, and its CluesAssets
        // is not filled here. After a click, GetCluesList therefore no longer returns the
        // serialized clues.
        Requirements = new StaffAndClueRequirement();
        Requirements.EnergyRequirement = GlobalConfigManager.Instance.Minigame.DefaultMinigameEnergyCost;
        Requirements.SlotsRequirements = new List<StaffRequirement>();
        // Staff count comes from the global task config, not from the inspector.
        Requirements.StaffAmountRequirement = GlobalConfigManager.Instance.Task.GetStaffAmountForTask;
    }

    public virtual string[] GetCluesList()
    {
        return Requirements.CluesAssets;
    }

    public void ToggleNarrativeMustShow(bool showNarrative)
    {
        _showNarrative = showNarrative;
    }
}
