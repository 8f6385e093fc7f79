/*
 * A profile node that opens the profile window unless the board camera is moving. It shows or
 * hides a highlight icon in place of the base scaling tween.
 */
using System.Linq;
using UnityEngine;
using SceneManagement;

public class CNProfile : CaseNode
{
    [Header("Profile Properties")]
    [SerializeField]
    private ProfileInfo _info;
    [SerializeField]
    private GameObject _highlightIcon;

    public ProfileInfo Info
    {
        get{return _info;}
    }

    public bool Unlocked = false;

    protected override void ClickNode ()
    {
        if (CaseBoardNodesHandler.Instance.IsMovingCamera())
        {
            return;
        }

        CaseWindowSceneModel model = new CaseWindowSceneModel(SceneIndexEnum.ProfileWindow);
        model.origin = this;

        SceneTransitionManager.Instance.AddScene(SceneIndexEnum.ProfileWindow, model, false, false, true);
    }

    public bool IsSuspect()
    {
        // A profile counts as a suspect when any of its entries is exonerating or incriminating.
        return Info.Entries.Any(e => e.Type == EEntryType.Exonerating || e.Type == EEntryType.Incriminating);
    }

    public override int GetCurrentStepIndex()
    {
        // The step index is the count of entries whose unlocking node is completed; two of four
        // unlocked gives 2.
        return Info.Entries.Count(e => CaseBoardProgressionManager.Instance.IsNodeCompleted(e.UnlockingNodeID));
    }


    public override void StartHightlight()
    {
        isHighlighted = true;
        if(_highlightIcon != null)
        {
            _highlightIcon.SetActive(true);
        }
    }

    public override void StopHighlight()
    {
        isHighlighted = false;
        if(_highlightIcon != null)
        {
            _highlightIcon.SetActive(false);
        }
    }
}
