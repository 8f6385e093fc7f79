/*
 * Scene controller for case-board popup windows. InitSequence stores the CaseWindowSceneModel
 * once, and OnPostLoading passes its data to the window handler found on windowHandlerObject. A
 * model with an assignment time is shown through the assignment overload; any other model goes
 * through the node overload. The back transition hides the window and closes the additive scene.
 */
using System.Collections;
using UnityEngine;

public class CaseWindowSceneController : SceneManagement.SceneController
{

	public GameObject windowHandlerObject;
    public Canvas windowMainCanvas;
    public bool useUiCamera;
	private ICaseBoardWindowHandler windowHandler;
    private CaseWindowSceneModel _casePopupModel;
	private bool _available = false;

    public override IEnumerator InitSequence (SceneManagement.SceneModel model)
    {
        // Initialization runs once; later calls keep the first model.
        if(!_isInitialized)
        {
            _sceneModel = model;
            _casePopupModel = _sceneModel as CaseWindowSceneModel;
			_available = true;
            _isInitialized = true;
        }

        yield break;
    }

    public override IEnumerator OnPostLoading ()
    {
        yield return base.OnPostLoading();

        windowHandler = windowHandlerObject.GetComponent<ICaseBoardWindowHandler>();

        // Different depending of minigame or assignment
        if(_casePopupModel.assignmentTime == null)
        {
            windowHandler.ShowWindow(_casePopupModel.origin, _casePopupModel.currentNodeStepIndex, _casePopupModel.narrativeID, _casePopupModel.endNarrativeID, _casePopupModel.windowTitleID, _casePopupModel.windowDescriptionID, _casePopupModel.config, _casePopupModel.onClose);
        }
        else
        {
            windowHandler.ShowWindow(_casePopupModel.assigment, _casePopupModel.currentNodeStepIndex, _casePopupModel.narrativeID, _casePopupModel.endNarrativeID, _casePopupModel.assignmentTime);
        }

        if(useUiCamera)
        {
            // When enabled, the canvas switches to camera space and renders through the shared UI
            // camera.
            windowMainCanvas.renderMode = RenderMode.ScreenSpaceCamera;
            windowMainCanvas.worldCamera = UiCameraHelper.s_uiCamera;
        }

    }

    public override void OnBackTransition ()
    {
        // Back is ignored before initialization or while the transition manager is not available
        // for a transition.
        if(_isInitialized && SceneManagement.SceneTransitionManager.Instance.IsAvailableForTransition())
        {
            windowHandler.HideWindow();
            SceneManagement.SceneTransitionManager.Instance.CloseCurrentAdditiveScene();
        }
    }

    public override IEnumerator OnDispose()
    {
		_available = false;

        return base.OnDispose();
    }

    public override void Update ()
    {
        // The base update is skipped for the close-case window and after disposal.
        if(_available && _casePopupModel.sceneIndex != SceneManagement.SceneIndexEnum.CloseCaseWindow)
        {
            base.Update();
        }
    }
}
