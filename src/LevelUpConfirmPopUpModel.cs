/*
 * Confirmation model adding preformatted strings for current and new soft values, level-up time
 * and cost.
 */
using SceneManagement;

public class LevelUpConfirmPopUpModel : GenericConfirmationPopupModel
{
	public string CurrentSoft;
	public string CurrentMaxSoft;

	public string NewSoft;
	public string NewMaxSoft;

	public string TimeToLevelUp;
	public string LevelUpCost;
}
