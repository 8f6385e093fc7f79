using SceneManagement;
using System.Collections;
using UnityEngine;

/// <summary>
/// Model for the standard tally used in the most scenarios
/// </summary>
public class SimplifiedTallySceneModel : BaseWindowSceneModel
{
    public IAssigment Node;
    public System.Action OnComplete;
    public bool IsReplay;
    public GameObject Timegate;
}

/// <summary>
/// The CaseResolved tally is a special case of a tally that has many possible outcomes
/// </summary>
public class RCGCaseTallySceneModel : BaseWindowSceneModel
{

}

/// <summary>
/// The PartialConclusion tally is a special case of a tally that has many possible outcomes
/// </summary>
public class PartialConclusionTallySceneModel : BaseWindowSceneModel
{

}

/// <summary>
/// Custom scene controller for all Tally Screens
/// </summary>
public class TallySceneController : SceneController
{
    #region Public Fields
    /// <summary>
    /// reference to main tally newHander monobehavior object
    /// </summary>
    public GameObject windowHandlerObject;

    /// <summary>
    /// reference to main tally canvas
    /// </summary>
    public Canvas windowMainCanvas;

    public bool useUiCamera;
    #endregion

    #region Private Fields
    /// <summary>
    /// a reference to the script attached to windowHandler
    /// </summary>
    TallyManager windowHandler;

    /// <summary>
    /// Reference to sceneModel passed in from SceneTransitionManager
    /// </summary>
    SceneModel _model;
    #endregion

    #region Public Methods
    /// <summary>
    /// Coroutine handling all initialisation from _model
    /// </summary>
    /// <param name="model"> Custom model object passed to definedScene.</param>
    public override IEnumerator InitSequence(SceneModel model)
    {
        // Initialisation runs once; a second call keeps the first model and ignores the new one.
        if (!_isInitialized)
        {
            // Cache sceneModel and any other variables
            _sceneModel = model;
            // The tally reads this cached copy in OnPostLoading, so InitSequence must have run
            // before it.
            _model = _sceneModel;
            _isInitialized = true;
        }

        yield break;
    }

    public override void Update() { }

    /// <summary>
    /// Wait until all animations are done and scene is active, then show the tally win.
    /// Shows the tally screen, and data regarding to what progress is being made
    /// by the player.
    /// </summary>
    public override IEnumerator OnPostLoading()
    {
        // The base post-loading work finishes first, so the tally is only shown once the scene is
        // active.
        yield return base.OnPostLoading();

        // Set up the tally screen based off model data
        windowHandler = windowHandlerObject.GetComponent<TallyManager>();
        // The handler is fetched here rather than in InitSequence, so OnBackTransition before this
        // point has no handler to close.
        windowHandler.ShowTally(_model);

        //If the tally window is part of the UI camera rendering pipeline
        if (useUiCamera)
        {
            // Switching to camera space after ShowTally means the first frame may still render in
            // overlay mode.
            windowMainCanvas.renderMode = RenderMode.ScreenSpaceCamera;
            windowMainCanvas.worldCamera = UiCameraHelper.s_uiCamera;
        }
    }

    public override void OnBackTransition ()
    {
        // The tally closes before the base transition so its own teardown runs while the scene is
        // still present.
        windowHandler.CloseTally();

        base.OnBackTransition();
    }

    public void ForceClose()
    {
    }
    #endregion
}
