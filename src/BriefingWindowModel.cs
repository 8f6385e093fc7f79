using SceneManagement;

/// <summary>
/// Implemented by briefing windows so the model can start the case.
/// </summary>
public interface IBriefingWindowHandler
{
	void LoadCase();
}

public class BriefingWindowSceneModel : BaseWindowSceneModel
{
	public IBriefingWindowHandler	windowHandler;
	public StaffAndClueRequirement  staffAndClueRequirement;
}
