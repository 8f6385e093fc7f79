/*
 * A hidden-object minigame node that can be replayed in return steps. Each HOReturnStep becomes
 * active once its prerequisite node is completed, and the current step decides which narratives
 * and clues the briefing window uses. ClickNode builds the briefing model from that step: the
 * node's own narratives for step 0, a step's own narratives after that, and none when the current
 * step was already completed.
 */
using AnalyticsSystem;
using UnityEngine;
using System.Collections.Generic;
using SaveSystem;

public class CNHOMinigame : CNMinigame
{

    [System.Serializable]
    public struct HOReturnStep
    {
        public CaseNode PrequesiteNode;
        public CaseNode BranchBeginningNode;
        public string BeginNarrativeID;
        public string EndNarrativeID;
        public string[] CluesAssets;
        public EFTUEFunnelStep funnelStep;
    }
    [SerializeField]
    private List<HOReturnStep> _steps = new List<HOReturnStep>();

    public List<HOReturnStep> Steps{get {return _steps;}}
    public int CurrentStep;

    protected override void ClickNode ()
    {
        int currentStep = GetCurrentStepIndex();
        int lastCompStepIndex = CaseBoardProgressionManager.Instance.GetLastCompletedNodeStepIndex(FullNodeID);

        // When the last completed step equals the current one and the base offset is 0, the step
        // is passed as -1. For example, with one prerequisite done and step 1 already recorded,
        // currentStep becomes -1 and both narratives are cleared.
        if(lastCompStepIndex == currentStep && CurrentStep == 0)
        {
            currentStep = -1;
        }

        string beginNarrativeID = this._entryNarrativeID;
        string endNarrativeID = this.exitNarrativeID;

        // Step n above 0 reads its narratives from _steps[n - 1], because step 0 is the node's
        // first play.
        if (currentStep > 0)
        {
            beginNarrativeID = _steps[currentStep - 1].BeginNarrativeID;
            endNarrativeID = _steps[currentStep - 1].EndNarrativeID;
        }
        else if(currentStep < 0)
        {
            beginNarrativeID = string.Empty;
            endNarrativeID = string.Empty;
        }


        Requirements.EnergyRequirement = GlobalConfigManager.Instance.Minigame.MinigameEnergyCost[ETaskType.eHidden];

        CaseWindowSceneModel model = new CaseWindowSceneModel(SceneManagement.SceneIndexEnum.MGBriefingWindow);
        model.origin = this;
        model.currentNodeStepIndex = currentStep;
        model.narrativeID = beginNarrativeID;
        model.endNarrativeID = endNarrativeID;
        model.windowTitleID = windowTitleID;
        model.windowDescriptionID = windowDescriptionID;

        SceneManagement.SceneTransitionManager.Instance.AddScene(SceneManagement.SceneIndexEnum.MGBriefingWindow, model, false, false, true);
    }

    /// <summary>
    /// Starts at CurrentStep and adds one for each step whose prerequisite node is completed;
    /// CurrentStep 0 with two of three prerequisites done gives 2.
    /// </summary>
    public override int GetCurrentStepIndex()
    {
        int currentStep = CurrentStep;

        foreach (HOReturnStep step in _steps)
        {
            if (step.PrequesiteNode != null && CaseBoardProgressionManager.Instance.IsNodeCompleted(step.PrequesiteNode.FullNodeID))
            {
                currentStep++;
            }
        }

        return currentStep;
    }

    public int GetTotalSteps()
    {
        return _steps.Count;
    }

    public bool IsStepCompletedForBranch(CaseNode firstNode)
    {
        // FindIndex gives -1 when no step begins at firstNode, so then any recorded step index of
        // 0 or more counts as completed.
        int stepIndex = _steps.FindIndex(s => s.BranchBeginningNode == firstNode);

        int currentStep = CaseBoardProgressionManager.Instance.GetLastCompletedNodeStepIndex(FullNodeID);

        return currentStep > stepIndex;
    }

    /// <summary>
    /// Step 0 uses the base requirement clues; a later step n uses the clues of _steps[n - 1].
    /// </summary>
    public override string[] GetCluesList()
    {
        int currentStep = GetCurrentStepIndex();

        if(currentStep == 0)
        {
            return base.GetCluesList();
        }

        return _steps[currentStep - 1].CluesAssets;
    }
}
