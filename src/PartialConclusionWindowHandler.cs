/*
 * Shows a partial conclusion node's background, clue icon and localized entry, marks the node
 * complete on opening, and wires the continue button. The first plain Action found in args becomes
 * the close callback. When a callback is set, continue runs it and then closes the window back to
 * the case board. When none is set, continue adds the partial conclusion tally scene instead.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using NarrativesSystem;
using ParticleVFX;
using SceneManagement;
using ApplangaSDK.Unity;

public class PartialConclusionWindowHandler : Singleton<PartialConclusionWindowHandler>, ICaseBoardWindowHandler
{

    [SerializeField]
    private Image _background;

    [SerializeField]
    private Image _clueIcon;

    [SerializeField]
    private Text _entry;

    [SerializeField]
    private Button _continueButton;

    private GameObject _root;

    private string _nodeID;

    /// <summary>
    /// Set from the first Action in args and never cleared, so a later opening without an Action
    /// keeps the earlier callback.
    /// </summary>
    private Action _onClose;

    protected override void onAwake()
    {
        _root = transform.GetChild(0).gameObject;
        DeactivateWindow();
    }

    //called when the case board window is opened
    public void ShowWindow(CaseNode origin, params object[] args)
    {
        _root.SetActive(true);
        CNConclusion conclusion = ((CNConclusion)origin);
        _background.sprite = conclusion.Background;
        _clueIcon.sprite = conclusion.ClueIcon;
        _entry.text = Applanga.GetString(conclusion.EntryKey, conclusion.EntryKey);
        _nodeID = origin.FullNodeID;
        foreach(var arg in args)
        {
            // Exact type match: only a plain Action is taken, not other delegate types.
            if(arg != null && arg.GetType() == typeof(Action))
            {
                _onClose = (Action)arg;
                break;
            }
        }
        // Listeners from earlier opens are cleared before the current one is added.
        _continueButton.onClick.RemoveAllListeners();
        // The listener reads _onClose when it is clicked, not when it is added.
        _continueButton.onClick.AddListener(()=> {
            //case board
            if (_onClose != null)
            {
                _onClose();
                HideWindow();
            }
            else //must be district map
            {
                // Without a callback the window stays open and only the tally scene is added; the
                // close count is reported there instead.
                ShowPartialConclusionTally();
            }
        });
        Singleton<CaseBoardProgressionManager>.Instance.CompleteNode(conclusion.FullNodeID, false);
        CaseBoardSceneController.OnOpenWindowCount();
    }

    public void ShowWindow(IAssigment orginNode, params object[] args)
    {

    }

    public void HideWindow()
    {
        DeactivateWindow();
        // Closing refreshes the case board nodes, pans the camera and reports the close, just as
        // the conclusion window does.
        CaseBoardNodesHandler.Instance.Refresh();
        int ftueStep = FTUEManager.Instance.FtueStep;
        CaseBoardNodesHandler.Instance.DoCameraPan(true);
        CaseBoardSceneController.OnCloseWindowCount();
    }

    private void DeactivateWindow()
    {
        _root.SetActive(false);
    }

    public void ShowPartialConclusionTally()
    {
        PartialConclusionTallySceneModel tallyModel = new PartialConclusionTallySceneModel();
        TallyManagerModel tMo = new TallyManagerModel()
        {
            TallyType = TallyManager.TallyType.PartialConclusion,
            sceneIndex = SceneIndexEnum.TaskTallyScreen,
            TallyModel = tallyModel
        };
            // Adds the task tally scene with an empty partial conclusion model wrapped in a
            // tally-manager model.
            SceneTransitionManager.Instance.AddScene(SceneIndexEnum.TaskTallyScreen, tMo, true);
        CaseBoardSceneController.OnCloseWindowCount();
    }
}
