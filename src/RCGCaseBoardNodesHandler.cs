using System.Collections.Generic;
using RandomCaseGeneration;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Board handler for generated cases. It fills the scene's node list from the stored minigame
/// configs and places the close-case node after the last active one.
/// </summary>
public class RCGCaseBoardNodesHandler : CaseBoardNodesHandler
{
    public RCGMinigameIconsDatabase RCGIconDB;

    public RCGCloseCase CaseCloseNode;

    public override void Initialize(RCGData coreData)
    {
        caseCode = coreData.ConsultantID;
        _data = coreData;

     
        _caseBoardScroller = GetComponentInChildren<ScrollRect>();
        _caseBoardDrawer = GetComponent<CaseBoardBranchesDrawer>();

        cashReward = GetGlobalConfigSoftCurrencyReward();
        safetyReward = GetGlobalConfigSafetyPointsReward();
        int realNodeAmount = 0;
        
        // Look for RCGMinigame in nodeList
        for (int i = 0; i < nodesList.Length; i++)
        {
            var node = nodesList[i];

            if(node.GetType() == typeof(RCGMinigame))
            {
                RCGMinigame rcgNode = (RCGMinigame)node;

                //  If it is show
                if (i < _data.MinigameConfigurations.Count)
                {
                    node.gameObject.SetActive(true);

                    MinigameSceneModel.RCGMinigameConfig config = _data.MinigameConfigurations[i];
                    //  Get its sprite
                    //  FirstOrDefault is not used and calling the get on a non existing key
                    //  so we can generate an exception on the log, this way we actually have
                    //  the error reference if we find a case where we need to really fail
                    RCGMinigameIconsDatabase.RCGIcon icon = RCGIconDB.DB[config.MinigameType];

                    //  Initialize it
                    rcgNode.Initialize(_data.ConsultantID, config, icon.MinigameIcon);
                    realNodeAmount++;
                }
                //  else, deactivate it
                else
                {
                    node.Disable();
                }
            }
        }

        // Close Case should be only enabled if all the other nodes are on
        // If this checking can be changed so it is more clean but while
        // that happens the only thing it worked(stable) is to retain
        // the same behaviour as before by checking the last node out
        // of the "enabled" nodes in a new case created
        CaseCloseNode.Parent = nodesList[realNodeAmount -1];
        // Needs at least one config and one spare node. With 4 active nodes, the close node hangs
        // off node 3 and sits at node 4's position.
        CaseCloseNode.transform.position = nodesList[realNodeAmount].transform.position;

        //  If we have all needed initialization, we can now discover
        //  our case nodes and generate our branches
        _caseBoardBranches = GetCaseBoardNodes();
        _caseBoardDrawer.Init(_caseBoardBranches);

        //We scale the left and right margins of the case board depending on the screen ratio so we respect ratios from 4:3 to 18:9
        float lerpPercentage = 1 - Mathf.Clamp(((Screen.width - _minReferenceScreenResolution.x) / (_maxReferenceScreenResolution.x - _minReferenceScreenResolution.x)), 0, 1);

        caseboardMargins.offsetMin = new Vector2(minRightMargin * lerpPercentage, caseboardMargins.offsetMin.y);

        caseboardMargins.offsetMax = new Vector2(maxLeftMargin * lerpPercentage, caseboardMargins.offsetMax.y);

        //Initialize the RCG Case Detail Name
        if (Singleton<RCGCaseDetailName>.Instance != null)
        {
            Singleton<RCGCaseDetailName>.Instance.Initialize();
        }

        Refresh();
        _isInitialized = true;
    }

    protected override void Start()
    {

    }

    /// <summary>
    /// Re-evaluates lock and highlight state for every enabled node, redraws the branches and
    /// flushes the save.
    /// </summary>
    public override void Refresh()
    {
        List<CaseNode> missingNodes = new List<CaseNode>();
        
        //  We refresh each node based on its own specific conditions
        foreach (CaseNode n in nodesList)
        {
            //  Is this node disabled (not going to be shown in the case) 
            //  NOTE: We don't compare on type to RCGMinigame because if we decide to add
            //  some other kind of assignment that can be regulated here, so we only 
            //  compare agains CaseNode type
            if (n.isDisabled)
            {
                continue;
            }

            //  We Initialize it, its completeness and if it should be highlighted
            bool shouldLock = isNodeLocked(n);
            
            if (shouldLock)
            {
                missingNodes.Add(n);
            }
            
            n.Init(shouldLock, lockedNodePrefab);

            if (shouldHighlight(n))
            {
                n.StartHightlight();
                CNMinigame node = n as CNMinigame;
                if (node != null)
                {
                    node.ToggleNarrativeMustShow(true);
                }
            }
            else
            {
                n.StopHighlight();
                CNMinigame node = n as CNMinigame;
                if (node != null)
                {
                    node.ToggleNarrativeMustShow(false);
                }
            }
        }
        
        // When the close-case node is the only locked node left, every task is done, so the
        // rate-us popup gets its chance.
        if (missingNodes.Count == 1 && missingNodes[0].GetType() == typeof(RCGCloseCase))
        {
            Singleton<RateUsSystem.RateUsManager>.Instance.TryToShowRateUsPopup(RateUsSystem.ERateUsSources.eConsulting);
        }

        _caseBoardDrawer.Refresh(_caseBoardBranches);
        
        Singleton<SaveSystem.SaveDataManager>.Instance.Flush();
    }

    /// <summary>
    /// A node without a parent is never locked. Otherwise it stays locked until its parent's node
    /// ID is marked completed.
    /// </summary>
    protected override bool isNodeLocked(CaseNode n)
    {
        if (n.Parent == null)
        {
            return false;
        }

        //  Is the parent completed?
        bool completed = Singleton<CaseBoardProgressionManager>.Instance.IsNodeCompleted(n.Parent.FullNodeID);
        return !completed;
    }

    protected override bool shouldHighlight(CaseNode n)
    {
        if (n.IsLocked)
        {
            return false;
        }

        // Should highlight the assignment or closing case node only if it is unlocked and still not done
        if (n.GetType() == typeof(RCGMinigame) || n.GetType() == typeof(CNConclusion) 
                                               || n.GetType() == typeof(CNFTUEConclusion))
        {
            return !Singleton<CaseBoardProgressionManager>.Instance.IsNodeCompleted(n.FullNodeID);
        }

        // Multi-step nodes are highlighted while their current step is beyond the last saved
        // completed step.
        int stepToComplete = n.GetCurrentStepIndex();
        int nodeStep = Singleton<CaseBoardProgressionManager>.Instance.GetLastCompletedNodeStepIndex(n.FullNodeID);
        return stepToComplete > nodeStep;
    }
}
