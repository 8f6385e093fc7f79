/*
 * Runs the end-of-case tally for a consultant case, following the same flow as the partner-case
 * tally. Init wires the step components and takes the cash and safety-point rollups from
 * CaseBoardNodesHandler. ShowTally snapshots safety progress into a simulated status bar and
 * starts StepsCoroutine, and CloseTally unsubscribes and loads the river district scene. Before
 * its first yield, StepsCoroutine grants currency and safety points, completes the case, clears
 * its timed tasks and their staff, unregisters the consultant case, records analytics and mission
 * progress, and saves. All of this therefore happens as soon as ShowTally starts it. The bar then
 * animates from the pre-reward snapshot to post-reward values through UpdateSimulatedSafetyBar.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AnalyticsSystem;
using HeadquartersSystem;
using SaveSystem;
using SceneManagement;
using UnityEngine;

public class RCGCaseTallyHandler : MonoBehaviour, ITallyWindowHandler
{
    [SerializeField] private Animator[] _tallySteps;
    [SerializeField] private CaseInfoStep _caseInfoStep;
    [SerializeField] private MultipleRollUpLabelStep _softAndRepStep;
    public SimulatedStatusBar _fakeStatusBar;

    /// <summary>
    /// Pre-reward safety snapshot as [rank, start points of that rank, start points of the next
    /// rank, current points]. It is filled in ShowTally and compared in UpdateSimulatedSafetyBar.
    /// </summary>
    private int[] _previousRankValues = new int[4];

    public Animator[] TallyAnimators
    {
        get { return _tallySteps; }
    }

    public ITallyStep[] TallySteps { get; private set; }

    public bool Skipped { get; set; }
    
    
    public void Init()
    {
        TallySteps = new ITallyStep[_tallySteps.Length];
        // Added on each Init and removed in CloseTally. This lets
        // TallyManager.UpdateStatusBarValues refresh the bar's currency from the profile.
        Singleton<TallyManager>.Instance.OnForceValuesUpdate += ForceSimulationValues;

        for (int i = 0; i < _tallySteps.Length; i++)
        {
            TallySteps[i] = _tallySteps[i].GetComponent<ITallyStep>();
        }
        
        // The case is shown moving from one short of its minigame total to the total.
        _caseInfoStep.SetUpCaseInfoValues(Singleton<CaseBoardNodesHandler>.Instance.caseNameKey, Singleton<CaseBoardNodesHandler>.Instance.TotalMinigames - 1, Singleton<CaseBoardNodesHandler>.Instance.TotalMinigames,Singleton<CaseBoardNodesHandler>.Instance.TotalMinigames, new string[0]);
        
        // Both rollups start at zero. EndValues[0] is later granted as soft currency and
        // EndValues[1] as safety points, so the order here matters.
        _softAndRepStep.SetRollupValues(new[] { 0, 0 }, new[] { Singleton<CaseBoardNodesHandler>.Instance.GetGlobalConfigSoftCurrencyReward(), Singleton<CaseBoardNodesHandler>.Instance.GetGlobalConfigSafetyPointsReward() });
        
        Skipped = false;
    }

    public void ShowTally(params object[] args)
    {
        ToggleActiveManager.TurnOff(Singleton<TallyManager>.Instance.Canvas.gameObject);

        int repLvl = Singleton<PlayerProfile>.Instance.ReputationLevel;
        DistrictData currentDistrict = Singleton<PlayerProfile>.Instance.GetCurrentDistrictData();
        // The snapshot uses GetSafetyRankForUI, while StepsCoroutine and UpdateSimulatedSafetyBar
        // read SafetyRank directly.
        int safetyRank = currentDistrict.GetSafetyRankForUI();
        int minSafetyPoints = BalanceFunctionDefinitions.SafetyRankFunction(safetyRank);
        int maxSafetyPoints = BalanceFunctionDefinitions.SafetyRankFunction(safetyRank + 1);
        _previousRankValues[0] = safetyRank;
        _previousRankValues[1] = minSafetyPoints;
        _previousRankValues[2] = maxSafetyPoints;
        _previousRankValues[3] = Singleton<PlayerProfile>.Instance.GetCurrentDistrictData().SafetyPoints;
        // The safety fill is InverseLerp of current points over the rank's range, e.g. 100 to 250
        // with 175 points gives 0.5.
        _fakeStatusBar.Init(repLvl, safetyRank, (int)Singleton<PlayerProfile>.Instance.SoftC, Singleton<PlayerProfile>.Instance.HardC,BalanceFunctionDefinitions.NormalizedReputation(repLvl,Singleton<PlayerProfile>.Instance.Reputation),Mathf.InverseLerp(minSafetyPoints,maxSafetyPoints,_previousRankValues[3]));

        if (Singleton<StatusBarManager>.Instance != null)
        {
            Singleton<StatusBarManager>.Instance.Activate();
        }
        
        // Must follow the snapshot, because the coroutine grants rewards before its first yield
        // and Unity runs that part inside this call.
        StartCoroutine(StepsCoroutine());
        
        // Players below the consultant-conclusion FTUE step are moved straight to it and
        // OnFTUEStepChanged is raised. Players already past it are left alone and get no funnel
        // event below.
        if (Singleton<FTUEManager>.Instance.FtueStep < Constants.FTUE_ConsultantConclusionStep)
        {
            Singleton<FTUEManager>.Instance.FtueStep = Constants.FTUE_ConsultantConclusionStep;
            Singleton<FTUEManager>.Instance.OnFTUEStepChanged();
        }

        if (Singleton<FTUEManager>.Instance.FtueStep == Constants.FTUE_ConsultantConclusionStep)
        {
            Singleton<AnalyticsManager>.Instance.FTUEFunnelEvent(EFTUEFunnelStep.eStep41);
        }
    }

    public IEnumerator StepsCoroutine()
    {
        //Safety Ranking
        int prevSafetyRank = Singleton<PlayerProfile>.Instance.GetCurrentDistrictData().SafetyRank;
        // Soft currency is granted before safety points here. prevSafetyRank, read before either,
        // is what the rank-up check after the steps compares against.
        Singleton<PlayerProfile>.Instance.ModifyCurrency(ECurrencyTypes.eSoftCurrency, _softAndRepStep.EndValues[0], false, EGoldSources.eNone, ECashSources.eConsultingReward, ECashProductPurchasable.eNone, EGoldProductPurchasable.eNone);
        Singleton<PlayerProfile>.Instance.AddSafetyPoints(Singleton<PlayerProfile>.Instance.LatestActiveDistrict, _softAndRepStep.EndValues[1]);
        Singleton<CaseBoardProgressionManager>.Instance.CompleteCase(Singleton<CaseBoardNodesHandler>.Instance.caseCode);
        Singleton<HeadquartersManager>.Instance.OnNewCrimeSolved(false);
        
        List<string> timedTaskKeys = new List<string>();
        // Keys are collected before removal so RegisteredTasks is not changed while its Keys are
        // enumerated. Any key containing the case code as a substring matches.
        foreach(string key in Singleton<TimeManagement.TimeManager>.Instance.RegisteredTasks.Keys)
        {
            if(key.Contains(Singleton<CaseBoardNodesHandler>.Instance.caseCode))
            {
                timedTaskKeys.Add(key);
            }
        }
        
        foreach(string key in timedTaskKeys)
        {
            // Assigned staff are set Inactive before RemoveTask, while the task's AssignedStaffs
            // can still be read.
            foreach (string staff in Singleton<TimeManagement.TimeManager>.Instance.RegisteredTasks[key].AssignedStaffs)
            {
                Singleton<PlayerProfile>.Instance.SetStaffState(staff, StaffSystem.EStaffStatus.Inactive);
            }
            
            Singleton<TimeManagement.TimeManager>.Instance.RemoveTask(key);
        }

        Singleton<AssignmentCaseManager>.Instance.UnregisterCurrentConsultantCase();
        
        Singleton<AnalyticsManager>.Instance.SafetyPointsEarntEvent(ESafetyPointsSources.eConsultingReward, _softAndRepStep.EndValues[1]);
        
        Singleton<AnalyticsManager>.Instance.ConsultantCaseCompletedEvent(Singleton<CaseBoardNodesHandler>.Instance.caseCode);

        // Counts one consulting mission toward the current district's progress for each completed
        // case.
        Singleton<PoliceStationManager>.Instance.AddMissionProgressToCurrentDistrict(EMissionTypes.eConsulting, 1);

        // The saves follow every state change above and run before the first step animation.
        Singleton<SaveDataManager>.Instance.PartialSave(Singleton<PlayerProfile>.Instance);
        
        Singleton<SaveDataManager>.Instance.PartialSave(Singleton<CaseBoardProgressionManager>.Instance);
        
        for (int i = 0; i < TallySteps.Length; i++)
        {
            // Steps play strictly in order, each awaited before the next.
            yield return TallySteps[i].PlayStep();
        }
        
        // Queues the safety rank-up scene with the new rank only after all steps have played, and
        // only if the points crossed a rank boundary.
        if (prevSafetyRank != Singleton<PlayerProfile>.Instance.GetCurrentDistrictData().SafetyRank)
        {
            RankUpSceneModel rankUpSceneModel = new RankUpSceneModel
            {
                sceneIndex = SceneIndexEnum.SafetyRankLevelUp, rank = Singleton<PlayerProfile>.Instance.GetCurrentDistrictData().SafetyRank
            };
            
            Singleton<SceneTransitionManager>.Instance.AddScene(rankUpSceneModel.sceneIndex, rankUpSceneModel);
        }
    }
    
    private void ForceSimulationValues()
    {
        _fakeStatusBar.UpdateSoftCurrency((int) Singleton<PlayerProfile>.Instance.SoftC);
        _fakeStatusBar.UpdateHardCurrency(Singleton<PlayerProfile>.Instance.HardC);
    }

    public void CloseTally()
    {
        // Funnel step 42 is sent only if the FTUE step still equals the consultant-conclusion step
        // that ShowTally set or confirmed.
        if (Singleton<FTUEManager>.Instance.FtueStep == Constants.FTUE_ConsultantConclusionStep)
        {
            Singleton<AnalyticsManager>.Instance.FTUEFunnelEvent(EFTUEFunnelStep.eStep42);
        }
        
        ToggleActiveManager.TurnOn();
        Singleton<TallyManager>.Instance.OnForceValuesUpdate -= ForceSimulationValues;
        StartCoroutine(LoadMainMap());
    }
    
    private IEnumerator LoadMainMap()
    {
        // One frame passes before the district map scene is loaded.
        yield return null;
        SceneModel model = new SceneModel();
        model.sceneIndex = SceneIndexEnum.D0_RiverDistrict;
        Singleton<SceneTransitionManager>.Instance.LoadScene(SceneIndexEnum.D0_RiverDistrict, model);
    }

    public void DisplayTally()
    {
    }
    
    public void UpdateSimulatedSoftCurrencyAmount(int finalValue)
    {
        // The bar takes the profile's current soft currency, which StepsCoroutine has already
        // increased.
        _fakeStatusBar.UpdateSoftCurrency((int)Singleton<PlayerProfile>.Instance.SoftC);

    }

    public void UpdateSimulatedSafetyBar(int finalValue)
    {
        int safetyRank = Singleton<PlayerProfile>.Instance.GetCurrentDistrictData().SafetyRank;
        int minSafetyPoints = BalanceFunctionDefinitions.SafetyRankFunction(safetyRank);
        int maxSafetyPoints = BalanceFunctionDefinitions.SafetyRankFunction(safetyRank + 1);
        // Post-reward values in the same layout as _previousRankValues.
        int[] currentRankValues = new int[4];
        currentRankValues[0] = safetyRank;
        currentRankValues[1] = minSafetyPoints;
        currentRankValues[2] = maxSafetyPoints;
        currentRankValues[3] = Singleton<PlayerProfile>.Instance.GetCurrentDistrictData().SafetyPoints;
        // At max prestige, the bar keeps the values ShowTally set and no animation plays.
        if (!Singleton<PlayerProfile>.Instance.GetCurrentDistrictData().CheckMaxPrestige())
            _fakeStatusBar.AnimateSafetyBar(_previousRankValues, currentRankValues);
    }
}
