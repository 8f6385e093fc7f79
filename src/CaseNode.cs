/*
 * Abstract base for case-board nodes. Awake builds FullNodeID from the board's case code plus
 * nodeID, Init locks or unlocks the node, and OnClick forwards to the subclass's ClickNode only
 * when the node is unlocked. Locking hides the node and places a marker from the given prefab at
 * its position under the same parent. Unlocking destroys that marker and shows the node again.
 */
using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;
using SaveSystem;
using NarrativesSystem;

public abstract class CaseNode : MonoBehaviour
{
    public string nodeID;

    [SerializeField]
    protected CaseNode _parent = null;
    public CaseNode Parent { get{return _parent;} set{_parent = value;} }
    private Transform _lockedMarker;
    public string FullNodeID{get; set;}
    public bool IsLocked{get; private set;}
    public bool isDisabled{get; private set;}  
    public bool isHighlighted{get; protected set;}     

    protected abstract void ClickNode();

    public virtual bool IsDisabled()
    {
        return false;
    }

    protected virtual void Awake()
    {
        if(CaseBoardNodesHandler.Instance != null)
        {
            // If the handler has no instance yet, FullNodeID stays null.
            this.FullNodeID = CaseBoardNodesHandler.Instance.caseCode + nodeID;
        }
    }

    public virtual void Init(bool isLocked, GameObject lockedPrefab)
    {
        IsLocked = isLocked;

        if(IsLocked)
        {
            // The marker is created only once, so locking again reuses it.
            if(_lockedMarker == null)
            {
                _lockedMarker = Instantiate(lockedPrefab).transform;
                _lockedMarker.position = transform.position;
                _lockedMarker.SetParent(transform.parent, true);
                _lockedMarker.localScale = Vector3.one;
            }

            this.gameObject.SetActive(false);
        }
        else if(_lockedMarker != null)
        {
            Destroy(_lockedMarker.gameObject);
            this.gameObject.SetActive(true);
        }
    }

    public void Disable()
    {
        isDisabled = true;
        this.gameObject.SetActive(false);
    }

    public void OnClick()
    {
        if(IsLocked)
        {
            return;
        }

        ClickNode();
    }

    public virtual int GetCurrentStepIndex()
    {
        return -1;
    }

    public virtual void StartHightlight()
    {
        isHighlighted = true;
        // Any running tween is killed and the scale reset first, so the loop between 1 and 1.2
        // starts cleanly.
        this.transform.DOKill();
        this.transform.localScale = Vector3.one;
        this.transform.DOScale(1.2f, 0.7f).SetLoops(-1, LoopType.Yoyo);
    }

    public virtual void StopHighlight()
    {
        isHighlighted = false;
        this.transform.DOKill();
        this.transform.localScale = Vector3.one;
    }
}
