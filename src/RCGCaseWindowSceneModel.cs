/*
 * Data for the case window. A non-null timed task selects the assignment window, and a step index
 * of -1 is the default.
 */
using SceneManagement;
using TimeManagement;

public class RCGCaseWindowSceneModel : SceneModel
{
    public RCGMinigame origin;
    public TimedTask assignmentTime;
    public int currentNodeStepIndex = -1;
    public string narrativeID = string.Empty;
    public string endNarrativeID = string.Empty;
    public string windowTitleID = string.Empty;
    public string windowDescriptionID = string.Empty;
}
