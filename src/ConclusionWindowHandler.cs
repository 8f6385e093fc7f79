/*
 * Shows a conclusion node's background, clue icon and localized entry text, and marks the node
 * complete as soon as the window opens. Closing hides the window root, refreshes the case board
 * nodes, pans the camera and reports the close to CaseBoardSceneController, which matches the open
 * count reported in ShowWindow.
 */
using UnityEngine;
using UnityEngine.UI;
using NarrativesSystem;
using ParticleVFX;
using SceneManagement;
using ApplangaSDK.Unity;

public class ConclusionWindowHandler : Singleton<ConclusionWindowHandler>, ICaseBoardWindowHandler
{

    [SerializeField]
    private Image _background;

    [SerializeField]
    private Image _clueIcon;

    [SerializeField]
    private Text _entry;

    private string _nodeID;

    private GameObject _root;
    protected override void onAwake()
    {
        _root = transform.GetChild(0).gameObject;
        // DeactivateWindow only hides the root. Starting hidden therefore does not refresh the
        // board or change the window count, unlike HideWindow.
        DeactivateWindow();
    }

    //called when the case board window is opened
    public void ShowWindow(CaseNode origin, params object[] args)
    {
        _root.SetActive(true);
        CNConclusion conclusion = ((CNConclusion)origin);
        _background.sprite = conclusion.Background;
        _clueIcon.sprite = conclusion.ClueIcon;
        // Localized lookup that uses the key itself as the fallback text.
        _entry.text = Applanga.GetString(conclusion.EntryKey, conclusion.EntryKey);
        _nodeID = origin.FullNodeID;
        Singleton<CaseBoardProgressionManager>.Instance.CompleteNode(conclusion.FullNodeID, false);
        CaseBoardSceneController.OnOpenWindowCount();
    }

    public void ShowWindow(IAssigment orginNode, params object[] args)
    {

    }

    public void HideWindow()
    {
        DeactivateWindow();
        CaseBoardNodesHandler.Instance.Refresh();
        CaseBoardNodesHandler.Instance.DoCameraPan(true);
        CaseBoardSceneController.OnCloseWindowCount();
    }

    private void DeactivateWindow()
    {
        _root.SetActive(false);
    }
}
