using SceneManagement;

/// <summary>
/// Implemented by windows with staff slots, so a slot can open the staff tray and hand back a card.
/// </summary>
public interface IBriefingWindowHandler
{
	void ShowTray();
	void SelectStaffMember(StaffSystem.StaffCardController card);
}

public class BriefingWindowSceneModel : BaseWindowSceneModel
{
	public IBriefingWindowHandler	windowHandler;
	public StaffAndClueRequirement  staffAndClueRequirement;
}
