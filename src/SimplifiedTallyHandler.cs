/*
 * Shows the tally for an assignment case node. ShowTally takes a SimplifiedTallySceneModel, moves
 * its timegate object into this window and initialises a simulated status bar with pre-reward
 * values. It then adds the reputation reward, reduced on replays, and fills the case info step.
 * The step animations do not start there: TallyManager calls OnIntroAnimFinished once the intro
 * ends, and that plays every ITallyStep found under this object in order. CloseTally sends the
 * FTUE funnel event after the node's step, restores the status bar canvas, hides the steps,
 * refreshes the case board and runs the model's OnComplete callback.
 */
using System;
using System.Collections;
using AnalyticsSystem;
using DG.Tweening;
using UnityEngine;

public class SimplifiedTallyHandler : MonoBehaviour, ITallyWindowHandler
{
    [SerializeField] private CaseInfoStep _caseInfo;
    [SerializeField] private Transform _timegateArea;
    [SerializeField] private Animator[] _tallySteps;
    /// <summary>
    /// Local scale given to the model's timegate object when it is placed in _timegateArea.
    /// </summary>
    [SerializeField] private Vector3 _timegateScaleValue = new Vector3(1.5f, 1.3f, 1);
    
    /// <summary>
    /// Callback taken from the model and invoked last in CloseTally.
    /// </summary>
    private Action _onComplete;
    /// <summary>
    /// Null when the model's node is not a CNAssignment, in which case CloseTally sends no funnel
    /// event.
    /// </summary>
    private CNAssignment caseNode;
    
    // UI
    private SimplifiedTallySceneModel _model;
    public SimulatedStatusBar _fakeStatusBar;

    public Animator[] TallyAnimators => _tallySteps;

    public int TotalScore { get; set; }
    public int ReputationScore { get; set; }
    public double PrevRep { get; set; }
    public int PrevRepLvl { get; set; }

    public bool Skipped { get; set; }
    public ITallyStep[] TallySteps { get; private set; }

    public void Init()
    {
        // Passing true includes inactive children, so steps that are disabled at this point are
        // still collected, in hierarchy order.
        TallySteps = GetComponentsInChildren<ITallyStep>(true);
        Skipped = false;
        Singleton<TallyManager>.Instance.OnForceValuesUpdate += ForceSimulationValues;
    }
    
    public void ShowTally(params object[] args)
    {
        ToggleActiveManager.TurnOff(Singleton<TallyManager>.Instance.Canvas.gameObject);
        if (Singleton<StatusBarManager>.Instance != null)
        {
            // Only the status bar's canvas is disabled, and CloseTally re-enables it. Activate
            // below still runs on the manager.
            Singleton<StatusBarManager>.Instance.GetComponentInChildren<Canvas>().enabled = false;
        }
        // args[0] must be a SimplifiedTallySceneModel. TallyManager passes its TallyModel here,
        // and any other type makes this cast throw.
        _model = (SimplifiedTallySceneModel)args[0];
        _onComplete = _model.OnComplete;

        GameObject timegate = _model.Timegate;
        timegate.transform.localScale = _timegateScaleValue;
        // Passing false keeps the local transform values, so the scale just set applies inside
        // _timegateArea.
        timegate.transform.SetParent(_timegateArea, false);

        // Captured before AddReputation below, so the previous reputation and level stay readable
        // after the reward is added.
        PrevRep = Singleton<PlayerProfile>.Instance.Reputation;
        PrevRepLvl = Singleton<PlayerProfile>.Instance.ReputationLevel;
        
        caseNode = _model.Node as CNAssignment;

        ReputationScore = ApplyRetryPenalization(_model.Node.GetRewardReputation());
        int repLvl = Singleton<PlayerProfile>.Instance.ReputationLevel;
        DistrictData currentDistrict = Singleton<PlayerProfile>.Instance.GetCurrentDistrictData();
        int safetyRank = currentDistrict.GetSafetyRankForUI();
        int minSafetyPoints = BalanceFunctionDefinitions.SafetyRankFunction(safetyRank);
        int maxSafetyPoints = BalanceFunctionDefinitions.SafetyRankFunction(safetyRank + 1);
        // The bar is built before AddReputation, so it starts from pre-reward reputation.
        _fakeStatusBar.Init(repLvl,safetyRank, (int)Singleton<PlayerProfile>.Instance.SoftC, Singleton<PlayerProfile>.Instance.HardC,BalanceFunctionDefinitions.NormalizedReputation(repLvl,Singleton<PlayerProfile>.Instance.Reputation),Mathf.InverseLerp(minSafetyPoints,maxSafetyPoints,currentDistrict.SafetyPoints));

        Singleton<PlayerProfile>.Instance.AddReputation(ReputationScore,false);

        // On a replay the completed count is passed twice, so the case info shows no progress.
        // Otherwise it shows one more minigame completed.
        _caseInfo.SetUpCaseInfoValues(Singleton<CaseBoardNodesHandler>.Instance.caseNameKey, Singleton<CaseBoardNodesHandler>.Instance.CompletedMinigames, Singleton<CaseBoardNodesHandler>.Instance.CompletedMinigames + (_model.IsReplay ? 0 : 1), Singleton<CaseBoardNodesHandler>.Instance.TotalMinigames, _model.Node.GetRequirements().CluesAssets);
        if (Singleton<StatusBarManager>.Instance != null)
        {
            Singleton<StatusBarManager>.Instance.Activate();
        }

        //Progress FTUE
        if (Singleton<FTUEManager>.Instance.FtueStep < Constants.FTUE_ConsultantConclusionStep)
        {
            Singleton<FTUEManager>.Instance.StepFtue();
        }

        // Completion variables are recalculated only on a first completion, not on a replay.
        if (!_model.IsReplay)
        {
            Singleton<CaseBoardNodesHandler>.Instance.CalculateCompletionVariables();
        }
    }

    /// <summary>
    /// Called by TallyManager for the Assignment type once the intro animation ends.
    /// </summary>
    public void OnIntroAnimFinished()
    {
        StartCoroutine(StepsCoroutine());   
    }

    private int ApplyRetryPenalization(int amount)
    {
        if (_model.IsReplay)
        {
            // Replays scale the reward by the configured multiplier and round to the nearest int,
            // e.g. 50 with 0.4 gives 20. First runs keep the full amount.
            float newAmount = amount * Singleton<GlobalConfigManager>.Instance.Task.RetryPenalizationMultiplier;
            return Mathf.RoundToInt(newAmount);
        }

        return amount;
    }
    
    public IEnumerator StepsCoroutine()
    {
        for (int i = 0; i < TallySteps.Length; i++)
        {
            yield return TallySteps[i].PlayStep();
        }
    }

    private void ForceSimulationValues()
    {
        _fakeStatusBar.UpdateSoftCurrency((int) Singleton<PlayerProfile>.Instance.SoftC);
        _fakeStatusBar.UpdateHardCurrency(Singleton<PlayerProfile>.Instance.HardC);
    }

    public void CloseTally()
    {
        if (caseNode != null && caseNode.funnelStep != EFTUEFunnelStep.eNone)
        {
            // Sends the funnel step whose enum value follows the node's own.
            Singleton<AnalyticsManager>.Instance.FTUEFunnelEvent(caseNode.funnelStep+1);
        }
        
        ToggleActiveManager.TurnOn();
        if (Singleton<StatusBarManager>.Instance != null)
        {
            Singleton<StatusBarManager>.Instance.GetComponentInChildren<Canvas>().enabled = true;
        }
        // Hides every step except the last one.
        for (int i = 0; i < TallySteps.Length-1; i++)
        {
            TallySteps[i].HideStep();
        }
        Singleton<TallyManager>.Instance.OnForceValuesUpdate -= ForceSimulationValues;
        Singleton<CaseBoardNodesHandler>.Instance.Refresh();
        _onComplete?.Invoke();
    }

    public void DisplayTally()
    {
    }
}
