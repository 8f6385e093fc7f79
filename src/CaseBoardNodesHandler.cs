/*
 * Drives one case board. It works out which nodes are locked and highlighted from saved
 * progression, builds root-to-leaf branches for the line drawers, and counts completed and total
 * minigames. Start builds the branches, sizes the margins to the screen, runs the first Refresh
 * and can pan to the active node. Each later Refresh re-applies lock and highlight state to every
 * node, updates the drawers and saves. Lock and highlight rules read CaseBoardProgressionManager,
 * and the line drawers call back into HasActiveChild on this singleton.
 */
using SceneManagement;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using RandomCaseGeneration;
using RateUsSystem;

public class CaseBoardNodesHandler : Singleton<CaseBoardNodesHandler>
{
    protected RCGData _data;

    public string caseNameKey;
    public string caseCode;
    public CaseNode[] nodesList;
    public GameObject lockedNodePrefab;
    public GameObject censoredNodePrefab;
    protected CaseBoardBranchesDrawer _caseBoardDrawer;
    public RectTransform caseboardMargins;
    protected ScrollRect _caseBoardScroller;

    [Tooltip("When enabled, the current active node will be focused by the camera when the caseboard is loaded.")]
    public bool forceCameraToActiveNode = false;
    protected bool _alreadyMoving = false;

    public RCGData DataModel => _data;

    public List<ProfileInfo> SuspectsInfoList { get; protected set; }

    public bool IsMovingCamera()
    {
        return _alreadyMoving;
    }

    protected bool _isInitialized = false;
    public bool IsInitialized => _isInitialized;

    public Action onCalculateCompletionVariables;


    public int cashReward = 10000;
    public int safetyReward = 1500;

    public float minRightMargin = 80f;
    public float maxLeftMargin = -80f;

    protected Vector2 _maxReferenceScreenResolution = new Vector2(1280f, 720f);
    protected Vector2 _minReferenceScreenResolution = new Vector2(960f, 720f);

    /// <summary>
    /// Filled once in Start from GetCaseBoardNodes and reused by every Refresh. Its order must
    /// match the drawer children, which are paired by index.
    /// </summary>
    protected List<List<CaseNode>> _caseBoardBranches = new List<List<CaseNode>>(); // Branches, each element is a separate

    /// <summary>
    /// -1 marks the value as not yet computed. The first read of either property runs
    /// CalculateCompletionVariables, and the values then stay until that method is called again.
    /// </summary>
    protected float _completedMinigames = -1;
    public float CompletedMinigames
    {
        get
        {
            if (_completedMinigames == -1)
            {
                CalculateCompletionVariables();
            }
            return _completedMinigames;
        }
    }

    protected float _totalMinigames = -1;
    public float TotalMinigames
    {
        get
        {
            if (_totalMinigames == -1)
            {
                CalculateCompletionVariables();
            }
            return _totalMinigames;
        }
    }

    /// <summary>
    /// When true, children of a CNConclusion follow the parent-completion rule in isNodeLocked
    /// instead of taking the conclusion's lock state.
    /// </summary>
    public bool AreConclusionsOptional = false;

    public virtual void Initialize(RCGData data)
    {
    }

    /// <summary>
    /// Order matters: branches must exist before the drawer Init, and the scroller must be found
    /// before Refresh and DoCameraPan, which scrolls it.
    /// </summary>
    protected virtual void Start()
    {
        SuspectsInfoList = new List<ProfileInfo>();

        _caseBoardDrawer = GetComponent<CaseBoardBranchesDrawer>();
        _caseBoardBranches = GetCaseBoardNodes();
        _caseBoardDrawer.Init(_caseBoardBranches);

        // lerpTime is 1 at widths of 960 or less and 0 at 1280 or more. Example: a 1120-wide
        // screen gives 0.5, so the left and right offsets become 40 and -40.
        float lerpTime = 1 - Mathf.Clamp((Screen.width - _minReferenceScreenResolution.x) / (_maxReferenceScreenResolution.x - _minReferenceScreenResolution.x), 0f, 1f);
        caseboardMargins.offsetMin = new Vector2(minRightMargin * lerpTime, caseboardMargins.offsetMin.y);
        caseboardMargins.offsetMax = new Vector2(maxLeftMargin * lerpTime, caseboardMargins.offsetMax.y);

        _caseBoardScroller = GetComponentInChildren<ScrollRect>();
        
        Refresh(); // Initial set-up of nodes

        if (forceCameraToActiveNode)
        {
            DoCameraPan(false);
        }

        _isInitialized = true;
    }

    // Used to refresh if a certain condition is met, to unlock nodes that
    // were previously locked
    public virtual void Refresh()
    {
        if (SuspectsInfoList != null) SuspectsInfoList.Clear();

        // Collected only to choose the rate-us action after the loop.
        List<CaseNode> lockedNodes = new List<CaseNode>();
        foreach (CaseNode node in nodesList)
        {
            bool lockState = isNodeLocked(node);
            if (lockState) lockedNodes.Add(node);
            node.Init(isNodeLocked(node), lockedNodePrefab);

            // The suspect list is rebuilt on every refresh, since it was cleared above.
            CNProfile nodeProfile = node as CNProfile;
            if (nodeProfile != null && nodeProfile.IsSuspect())
            {
                SuspectsInfoList.Add(nodeProfile.Info);
            }

            CNMinigame casted = node as CNMinigame;

            // Minigame nodes have their narrative flag toggled in step with the highlight.
            if (shouldHighlight(node))
            {
                node.StartHightlight();

                if (casted != null)
                {
                    casted.ToggleNarrativeMustShow(true);
                }
            }
            else
            {
                node.StopHighlight();

                if (casted != null)
                {
                    casted.ToggleNarrativeMustShow(false);
                }
            }
        }

        // Exactly one locked node, of exact type RCGCloseCase, tries the rate-us popup. All nodes
        // but one being locked resets the partner source instead; with 10 nodes, 9 locked resets
        // it.
        if (lockedNodes.Count == 1 && lockedNodes[0].GetType() == typeof(RCGCloseCase))
        {
            RateUsManager.Instance.TryToShowRateUsPopup(ERateUsSources.eConsulting);
        }
        else if (lockedNodes.Count == (nodesList.Length - 1))
        {
            RateUsManager.Instance.ResetSource(ERateUsSources.ePartner);
        }

        // Drawers read the lock and highlight state, so they refresh only after the loop has set
        // it.
        _caseBoardDrawer.Refresh(_caseBoardBranches);
        // On each refresh I want to save a checkpoint on the game
        SaveSystem.SaveDataManager.Instance.Flush();

    }

    /// <summary>
    /// Calls ScrollTo for each highlighted node in nodesList order, skipping nodes of exact type
    /// CNProfile when skipProfileNodes is set. ScrollTo ignores calls while a scroll is running,
    /// and MoveScroll clears that flag at once for a node already in view. As a result, the first
    /// highlighted node found off screen is the one scrolled to.
    /// </summary>
    public void DoCameraPan(bool skipProfileNodes = true)
    {
        if (!forceCameraToActiveNode) return;


        foreach (CaseNode node in nodesList)
        {
            if (skipProfileNodes && node.GetType() == typeof(CNProfile))
            {
                continue;
            }

            if (shouldHighlight(node))
            {
                ScrollTo(node);
            }
        }
    }

    public void ScrollTo(CaseNode caseNode)
    {
        if (_alreadyMoving)
        {
            return;
        }

        _alreadyMoving = true;
        StartCoroutine(MoveScroll(caseNode));
    }

    protected IEnumerator MoveScroll(CaseNode caseNode)
    {
        RectTransform content = _caseBoardScroller.content;
        RectTransform objTransform = caseNode.transform as RectTransform;

        // The camera comes from whichever scene controller sits on this object, so one of the two
        // must be present.
        CaseBoardSceneController controller = GetComponent<CaseBoardSceneController>();
        Camera cam;

        if (controller != null)
        {
            cam = controller.uiCamera;
        }
        else
        {
            cam = GetComponent<RCGCaseBoardSceneController>().uiCamera;
        }

        // Viewport x runs from 0 to 1 across the camera. A value from 0.1 to 0.9 counts as already
        // visible and ends the coroutine without moving.
        Vector2 normPos = cam.WorldToViewportPoint(caseNode.transform.position);
        float threshold = 0.2f;
        float upperBound = 0.5f + threshold;
        float lowerBound = 0.5f - threshold;

        float animationTime = 2f;
        // The node is already visible on screen
        if (normPos.x >= 0.1f && normPos.x <= 0.9f)
        {
            _alreadyMoving = false;
            yield break;
        }

        // Waits out the loading screen before taking over the scroller.
        while (ScreenFadeController.Instance.IsLoadingScreenActive())
        {
            yield return null;
        }

        // The ScrollRect is switched off while the tween translates the content directly, and
        // re-enabled after it completes.
        _caseBoardScroller.enabled = false;

        float caseNodeStartX = caseNode.transform.position.x;
        float targetPosX = cam.transform.position.x;
        bool goLeft = caseNodeStartX < targetPosX;
        float lastdX = 0f;

        // Tweens a value from the node's x to the camera's x over two seconds and moves the
        // content by the change since the last step, with the opposite sign. Example: node at -3,
        // camera at 0: goLeft is true, and a step to -2 gives delta -1, so the content moves +1
        // and carries the node toward the centre.
        Tween camTween = DOTween.To(() => caseNodeStartX, x =>
        {
            float delta = goLeft ? lastdX - Mathf.Abs((x - caseNodeStartX)) : Mathf.Abs((x - caseNodeStartX)) - lastdX;
            lastdX = Mathf.Abs((x - caseNodeStartX));
            // Movement stops near the ends of the scroll range: above 0.1 normalized position when
            // going left, below 0.98 when going right. The tween still runs its full time.
            if (goLeft && _caseBoardScroller.horizontalNormalizedPosition > 0.1f || !goLeft && _caseBoardScroller.horizontalNormalizedPosition < 0.98f)
            {
                content.Translate(-delta, 0, 0);
            }
        }, targetPosX, animationTime);

        yield return camTween.WaitForCompletion();
        _caseBoardScroller.enabled = true;
        _alreadyMoving = false;
    }

    /// <summary>
    /// Leaves are nodes that no node in nodesList names as Parent, excluding disabled nodes and
    /// nodes of exact type CNHOMinigame. A disabled child still keeps its parent from being a leaf.
    /// Each branch is the leaf's parent chain, reversed so index 0 is the root, and branches repeat
    /// any ancestors they share.
    /// </summary>
    protected List<List<CaseNode>> GetCaseBoardNodes()
    {
        List<List<CaseNode>> branches = new List<List<CaseNode>>();

        foreach (CaseNode currentNode in nodesList)
        {
            if (currentNode.GetType() == typeof(CNHOMinigame) || currentNode.IsDisabled())
            {
                continue;
            }

            if (nodesList.FirstOrDefault(x => x.Parent == currentNode) == null)
            {
                // The node is a leaf
                List<CaseNode> branch = new List<CaseNode>();
                branch.Add(currentNode);
                branches.Add(branch);
            }
        }

        foreach (List<CaseNode> branch in branches)
        {
            // We start with a leaf, so we travel upwards to the root
            CaseNode currentNode = branch[0];
            while (currentNode.Parent != null)
            {
                branch.Add(currentNode.Parent);
                currentNode = currentNode.Parent;
            }

            // We want to have them sorted from root to the leaf
            branch.Reverse();
        }

        return branches;
    }

    /// <summary>
    /// Walks up through profile parents, and through conclusion parents when conclusions are
    /// required, until it reaches a parent whose completion decides the lock.
    /// </summary>
    protected virtual bool isNodeLocked(CaseNode n)
    {
        if (n as CNProfile != null && (n as CNProfile).Unlocked)
        {
            return false;
        }

        if (n.GetType() == typeof(CNHOMinigame) || n.Parent == null)
        {
            // Parentless nodes are always unlocked
            return false;
        }

        // This is an exact-type match: a child of a CNProfile takes the profile's lock state,
        // which the Unlocked check above can clear.
        if (n.Parent.GetType() == typeof(CNProfile))
        {
            return isNodeLocked(n.Parent);
        }

        if (!AreConclusionsOptional && n.Parent.GetType() == typeof(CNConclusion))
        {
            return isNodeLocked(n.Parent);
        }

        // isLocked here is true when the parent is completed, and the node is locked when it is
        // false.
        bool isLocked = Singleton<CaseBoardProgressionManager>.Instance.IsNodeCompleted(n.Parent.FullNodeID);

        CNHOMinigame parentAsHoMinigame = n.Parent as CNHOMinigame;
        if (parentAsHoMinigame != null)
        {
            // Children of a CNHOMinigame parent also need that parent's step for this branch
            // completed. Example: a completed parent with the step not done gives isUnlocked
            // false, so the node is locked.
            bool isUnlocked = isLocked && parentAsHoMinigame.IsStepCompletedForBranch(n);
            return !isUnlocked;
        }

        return !isLocked;
    }

    // Needed since we now have pages that are "inactive by default"
    protected virtual bool shouldHighlight(CaseNode n)
    {
        // Locked nodes never highlight.
        if (n.IsLocked)
        {
            return false;
        }

        // These are exact type checks, so subclasses fall through to the step rule below. Listed
        // types highlight until completed. Before the FTUE autopsy step, under a profile parent,
        // they also need that parent completed.
        if (n.GetType() == typeof(CNMinigame) ||
            n.GetType() == typeof(CNConclusion) ||
            n.GetType() == typeof(CNFTUEConclusion) ||
            n.GetType() == typeof(CNPartialConclusion))
        {
            if (Singleton<FTUEManager>.Instance.FtueStep < Constants.FTUE_AutopsyTally && 
                n.Parent.GetType() == typeof(CNProfile))
            {
                return Singleton<CaseBoardProgressionManager>.Instance.IsNodeCompleted(n.Parent.FullNodeID) && 
                    !Singleton<CaseBoardProgressionManager>.Instance.IsNodeCompleted(n.FullNodeID);
            }

            return !Singleton<CaseBoardProgressionManager>.Instance.IsNodeCompleted(n.FullNodeID);
        }

        // Example: step 0 with nothing saved (-1) highlights, and saving step 0 stops it.
        int stepIndex = n.GetCurrentStepIndex();
        int lastCompletedStep = Singleton<CaseBoardProgressionManager>.Instance.GetLastCompletedNodeStepIndex(n.FullNodeID);
        return stepIndex > lastCompletedStep;
    }

    /// <summary>
    /// Only direct children count, and the node itself is skipped. It reads IsLocked as last set by
    /// Refresh.
    /// </summary>
    public virtual bool HasActiveChild(CaseNode n)
    {
        foreach (CaseNode node in nodesList)
        {
            if (n == node)
                continue;

            if (node.Parent == n && !node.IsLocked)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Skips disabled nodes. A CNHOMinigame counts its steps plus one: with GetTotalSteps 2 and
    /// last completed step 1, it adds 2 to completed and 3 to the total. Each other listed exact
    /// type adds one to the total, and one to completed when done. Listeners run after the counts
    /// are set.
    /// </summary>
    public void CalculateCompletionVariables()
    {
        _completedMinigames = 0;
        _totalMinigames = 0;

        for(int i = 0; i < nodesList.Length; i++)
        {
            CaseNode node = nodesList[i];
            Type nodeType = node.GetType();

            if(node.IsDisabled())
            {
                continue;
            }

            if (nodeType == typeof(CNHOMinigame))
            {
                CNHOMinigame branch = node as CNHOMinigame;

                _completedMinigames += Singleton<CaseBoardProgressionManager>.Instance.GetLastCompletedNodeStepIndex(branch.FullNodeID) + 1;
                _totalMinigames += branch.GetTotalSteps() + 1;
            }
            else if (nodeType == typeof(CNMinigame) || nodeType == typeof(CNAssignment) 
                || nodeType == typeof(CNCloseCase) || nodeType == typeof(RCGMinigame) || nodeType == typeof(RCGCloseCase))
            {
                _totalMinigames++;
                if (Singleton<CaseBoardProgressionManager>.Instance.IsNodeCompleted(node.FullNodeID))
                {
                    _completedMinigames++;
                }
            }
        }

        if (onCalculateCompletionVariables != null)
        {
            onCalculateCompletionVariables.Invoke();
        }
    }

    /// <summary>
    /// Clamps the player's safety rank to the last entry of the configured list. Example: five
    /// entries and rank 7 read index 4.
    /// </summary>
    public int GetGlobalConfigSoftCurrencyReward()
    {
        List<int> rewards = GlobalConfigManager.Instance.Consultant.CashRewardedPerSafetyRank;
        int safetyRank = PlayerProfile.Instance.GetCurrentDistrictData().SafetyRank;

        if (safetyRank >= rewards.Count)
        {
            safetyRank = rewards.Count - 1;
        }

        return rewards[safetyRank];
    }

    /// <summary>
    /// Uses the same clamping as the cash reward, over the safety-points list.
    /// </summary>
    public int GetGlobalConfigSafetyPointsReward()
    {
        List<int> rewards = GlobalConfigManager.Instance.Consultant.SafetyPointsPerSafetyRank;
        int safetyRank = PlayerProfile.Instance.GetCurrentDistrictData().SafetyRank;

        if (safetyRank >= rewards.Count)
        {
            safetyRank = rewards.Count - 1;
        }

        return rewards[safetyRank];
    }
}
