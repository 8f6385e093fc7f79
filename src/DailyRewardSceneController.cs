/*
 * Closes the daily reward window by running the inherited OnBackTransition.
 */
using SceneManagement;

public class DailyRewardSceneController : WindowSceneController
{
    public void Close()
    {
        OnBackTransition();
    }
}
