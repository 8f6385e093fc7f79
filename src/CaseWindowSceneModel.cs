/*
 * Carries the data a case window scene is opened with: the origin node, assignment, timing, text
 * IDs and minigame config, plus a close callback.
 */
using System;
using TimeManagement;

public class CaseWindowSceneModel : SceneManagement.SceneModel
{
    public CaseNode origin;
    public IAssigment assigment;
    public System.Action onClose;
    public TimedTask assignmentTime;
    public int currentNodeStepIndex = -1;

    public string narrativeID = string.Empty;
    public string endNarrativeID = string.Empty;
    public string windowTitleID = string.Empty;
    public string windowDescriptionID = string.Empty;
    public MinigameSceneModel.RCGMinigameConfig config;

    public CaseWindowSceneModel(SceneManagement.SceneIndexEnum index)
    {
        this.sceneIndex = index;
    }

    /// <summary>
    /// Calls onClose if one was set, and otherwise does nothing.
    /// </summary>
    public void OnClose()
    {
        if (onClose != null)
        {
            onClose();
        }
    }

}
