/*
 * Runs the end-of-case tally for a partner case. Init wires the step components and sets the cash
 * and safety-point rollups. ShowTally snapshots the district's safety progress into a simulated
 * status bar and starts StepsCoroutine, which grants and saves the rewards before it plays each
 * step in order. Unity runs a started coroutine up to its first yield immediately, so the rewards
 * are already applied when ShowTally returns. Later UpdateSimulatedSafetyBar calls therefore
 * compare the pre-reward snapshot with post-reward values. TallyManager calls Init before
 * ShowTally, raises OnForceValuesUpdate to snap the bar to real currency, and calls CloseTally,
 * which unsubscribes and loads the river district scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AnalyticsSystem;
using ArchiveSystem;
using SaveSystem;
using SceneManagement;
using UnityEngine;

public class PartialConclusionTallyHandler : MonoBehaviour, ITallyWindowHandler
{
    /// <summary>
    /// Step animators in play order. Init takes an ITallyStep from each one's GameObject, so each
    /// index of TallySteps matches the same index here.
    /// </summary>
    [SerializeField] private Animator[] _tallySteps;
    [SerializeField] private CaseInfoStep _caseInfoStep;
    [SerializeField] private MultipleRollUpLabelStep _softAndRepStep;
    public SimulatedStatusBar _fakeStatusBar;

    /// <summary>
    /// Safety progress captured in ShowTally before rewards are added, laid out as [rank, points
    /// where that rank starts, points where the next rank starts, current points].
    /// UpdateSimulatedSafetyBar builds the same layout from post-reward values and animates between
    /// the two.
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
        // Added on every Init and removed in CloseTally, so TallyManager.UpdateStatusBarValues can
        // push real currency into the simulated bar while this tally is open.
        Singleton<TallyManager>.Instance.OnForceValuesUpdate += ForceSimulationValues;

        for (int i = 0; i < _tallySteps.Length; i++)
        {
            TallySteps[i] = _tallySteps[i].GetComponent<ITallyStep>();
        }
        
        // The case is shown going from one short of its minigame total to complete.
        // SimplifiedTallyHandler passes the same three counts as completed, completed after this
        // run, and total.
        _caseInfoStep.SetUpCaseInfoValues(Singleton<CaseBoardNodesHandler>.Instance.caseNameKey, Singleton<CaseBoardNodesHandler>.Instance.TotalMinigames - 1, Singleton<CaseBoardNodesHandler>.Instance.TotalMinigames,Singleton<CaseBoardNodesHandler>.Instance.TotalMinigames, new string[0]);
        
        DistrictData currentDistrict = Singleton<PlayerProfile>.Instance.GetCurrentDistrictData();
        
        // Both rollups start at zero. Cash comes from the per-safety-rank table for the district's
        // current rank. Safety points come from SafetyRankPerPartner, indexed by the partner case
        // index clamped to the last entry: with 3 entries, a CaseIndex of 5 reads index 2.
        // StepsCoroutine grants EndValues[0] as soft currency and EndValues[1] as safety points,
        // matching this order.
        _softAndRepStep.SetRollupValues(new[] {0, 0}, new[] {Singleton<GlobalConfigManager>.Instance.PartnerCase.GetCashRewardPerSafetyRank(currentDistrict.SafetyRank), Singleton<GlobalConfigManager>.Instance.PartnerCase.SafetyRankPerPartner[Mathf.Min(Singleton<AssignmentCaseManager>.Instance.GetCurrentPartnerCase().CaseIndex,Singleton<GlobalConfigManager>.Instance.PartnerCase.SafetyRankPerPartner.Count-1)]});
        
        Skipped = false;
    }

    public void ShowTally(params object[] args)
    {
        ToggleActiveManager.TurnOff(Singleton<TallyManager>.Instance.Canvas.gameObject);
        
        int repLvl = Singleton<PlayerProfile>.Instance.ReputationLevel;
        int safetyRank = Singleton<PlayerProfile>.Instance.GetCurrentDistrictData().SafetyRank;
        int minSafetyPoints = BalanceFunctionDefinitions.SafetyRankFunction(safetyRank);
        int maxSafetyPoints = BalanceFunctionDefinitions.SafetyRankFunction(safetyRank + 1);
        _previousRankValues[0] = safetyRank;
        _previousRankValues[1] = minSafetyPoints;
        _previousRankValues[2] = maxSafetyPoints;
        _previousRankValues[3] = Singleton<PlayerProfile>.Instance.GetCurrentDistrictData().SafetyPoints;
        // The bar shows pre-reward values. Its safety fill is InverseLerp over the current rank's
        // point range, e.g. a min of 100, a max of 250 and 175 points give 0.5.
        _fakeStatusBar.Init(repLvl, safetyRank, (int)Singleton<PlayerProfile>.Instance.SoftC, Singleton<PlayerProfile>.Instance.HardC,BalanceFunctionDefinitions.NormalizedReputation(repLvl,Singleton<PlayerProfile>.Instance.Reputation),Mathf.InverseLerp(minSafetyPoints,maxSafetyPoints,_previousRankValues[3]));

        if (Singleton<StatusBarManager>.Instance != null)
        {
            Singleton<StatusBarManager>.Instance.Activate();
        }
        
        // Rewards are granted inside StepsCoroutine, which Unity runs to its first yield within
        // this call, so the snapshot above must come before it.
        StartCoroutine(StepsCoroutine());
            
        //Funnel Event
        Singleton<FTUEManager>.Instance.StepFtue();

        // StepFtue runs first, so the funnel event fires only when that advance lands exactly on
        // the consultant-conclusion step.
        if (Singleton<FTUEManager>.Instance.FtueStep == Constants.FTUE_ConsultantConclusionStep)
        {
            Singleton<AnalyticsManager>.Instance.FTUEFunnelEvent(EFTUEFunnelStep.eStep41);
        }
    }

    public IEnumerator StepsCoroutine()
    {
        //Safety Ranking
        int prevSafetyRank = Singleton<PlayerProfile>.Instance.GetCurrentDistrictData().SafetyRank;
        // prevSafetyRank is read above, before these points are added, so a rank change can be
        // detected once the steps have played.
        Singleton<PlayerProfile>.Instance.AddSafetyPoints(Singleton<PlayerProfile>.Instance.LatestActiveDistrict, _softAndRepStep.EndValues[1]);
        Singleton<PlayerProfile>.Instance.ModifyCurrency(ECurrencyTypes.eSoftCurrency, _softAndRepStep.EndValues[0], false, EGoldSources.eNone, ECashSources.ePartnerReward, ECashProductPurchasable.eNone, EGoldProductPurchasable.eNone);
        Singleton<CaseBoardProgressionManager>.Instance.CompleteCase(Singleton<CaseBoardNodesHandler>.Instance.caseCode);
        Singleton<HeadquartersSystem.HeadquartersManager>.Instance.OnNewCrimeSolved(false);
        
        // Keys are gathered first so RemoveTask is not called while RegisteredTasks.Keys is being
        // enumerated. Matching is by substring, so any key containing the case code is selected.
        List<string> timedTaskKeys = new List<string>();
        foreach(string key in Singleton<TimeManagement.TimeManager>.Instance.RegisteredTasks.Keys)
        {
            if(key.Contains(Singleton<CaseBoardNodesHandler>.Instance.caseCode))
            {
                timedTaskKeys.Add(key);
            }
        }
        
        foreach(string key in timedTaskKeys)
        {
            // Staff on each matched task are set Inactive before the task is removed, while its
            // AssignedStaffs can still be read.
            foreach (string staff in Singleton<TimeManagement.TimeManager>.Instance.RegisteredTasks[key].AssignedStaffs)
            {
                Singleton<PlayerProfile>.Instance.SetStaffState(staff, StaffSystem.EStaffStatus.Inactive);
            }
            
            Singleton<TimeManagement.TimeManager>.Instance.RemoveTask(key);
        }

        Singleton<ArchiveManager>.Instance.CheckAndAddToJustCompletedCases(AnalyticsIDs.GetPartnerArchiveCaseCode(Singleton<CaseBoardNodesHandler>.Instance.caseCode), false);
            
        Singleton<AnalyticsManager>.Instance.SafetyPointsEarntEvent(ESafetyPointsSources.ePartnerReward, _softAndRepStep.EndValues[1]);
        
        // Both saves follow every reward and completion change and run before the first step
        // animation starts.
        Singleton<SaveDataManager>.Instance.PartialSave(Singleton<PlayerProfile>.Instance);
        
        Singleton<SaveDataManager>.Instance.PartialSave(Singleton<CaseBoardProgressionManager>.Instance);
        
        for (int i = 0; i < TallySteps.Length; i++)
        {
            yield return TallySteps[i].PlayStep();
        }
        
        // If this case's points crossed a rank boundary, the safety rank-up scene is queued with
        // the new rank, but only after every step has played.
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
        // Sends funnel step 42, using the same FTUE step check as step 41 in ShowTally.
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
        // Takes the profile's current soft currency, which StepsCoroutine has already increased.
        _fakeStatusBar.UpdateSoftCurrency((int)Singleton<PlayerProfile>.Instance.SoftC);

    }

    public void UpdateSimulatedSafetyBar(int finalValue)
    {
        // Same layout as _previousRankValues but read after AddSafetyPoints. After a rank-up, the
        // two arrays hold different ranks and point ranges.
        int safetyRank = Singleton<PlayerProfile>.Instance.GetCurrentDistrictData().SafetyRank;
        int minSafetyPoints = BalanceFunctionDefinitions.SafetyRankFunction(safetyRank);
        int maxSafetyPoints = BalanceFunctionDefinitions.SafetyRankFunction(safetyRank + 1);
        int[] currentRankValues = new int[4];
        currentRankValues[0] = safetyRank;
        currentRankValues[1] = minSafetyPoints;
        currentRankValues[2] = maxSafetyPoints;
        currentRankValues[3] = Singleton<PlayerProfile>.Instance.GetCurrentDistrictData().SafetyPoints;
        
        _fakeStatusBar.AnimateSafetyBar(_previousRankValues,currentRankValues);
    }
}
