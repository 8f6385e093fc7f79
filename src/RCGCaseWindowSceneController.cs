/*
 * Hosts an additive case window. InitSequence only stores the model, and OnPostLoading opens the
 * window once base loading has completed. The window is shown in one of two ways, depending on
 * whether the model carries a timed task. Going back hides the window and then closes this
 * additive scene.
 */
using System.Collections;
using UnityEngine;

public class RCGCaseWindowSceneController : SceneManagement.SceneController
{
    public GameObject windowHandlerObject;
    
    private ICaseBoardWindowHandler windowHandler;

    private RCGCaseWindowSceneModel _casePopupModel;

    public override IEnumerator InitSequence(SceneManagement.SceneModel model)
    {
        if (!_isInitialized)
        {
            _sceneModel = model;
            // The as cast leaves this field null when the model is of another type.
            _casePopupModel = _sceneModel as RCGCaseWindowSceneModel;

            _isInitialized = true;
        }
        yield break;
    }

    public override IEnumerator OnPostLoading()
    {
        yield return base.OnPostLoading();

        // The handler is looked up after base post-loading, when the window object is ready.
        windowHandler = windowHandlerObject.GetComponent<ICaseBoardWindowHandler>();

        // A null assignmentTime selects the node overload with title and description keys.
        // Otherwise the same origin is passed as an IAssigment together with its timed task.
        if (_casePopupModel.assignmentTime == null)
        {
            windowHandler.ShowWindow(
                                     (CaseNode)_casePopupModel.origin, 
                                     _casePopupModel.currentNodeStepIndex,
                                     _casePopupModel.narrativeID,
                                     _casePopupModel.endNarrativeID, 
                                     _casePopupModel.windowTitleID, 
                                     _casePopupModel.windowDescriptionID);
        }
        else
        {
            windowHandler.ShowWindow(
                                     (IAssigment)_casePopupModel.origin, 
                                     _casePopupModel.currentNodeStepIndex,
                                     _casePopupModel.narrativeID,
                                     _casePopupModel.endNarrativeID, 
                                     _casePopupModel.assignmentTime);
        }
    }

    public override void OnBackTransition()
    {
        if (_isInitialized && Singleton<SceneManagement.SceneTransitionManager>.Instance.IsAvailableForTransition())
        {
            // The window is hidden before the additive scene is closed.
            windowHandler.HideWindow();
            Singleton<SceneManagement.SceneTransitionManager>.Instance.CloseCurrentAdditiveScene();
        }
    }
}
