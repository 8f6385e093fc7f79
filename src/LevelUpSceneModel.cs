/*
 * Building one of these blocks extra FTUE triggers until the level-up scene lifts the block.
 */
using SceneManagement;

public class LevelUpSceneModel : SceneModel
{
    public bool openGacha;
    public System.Action OnClose;

    public LevelUpSceneModel ()
    {
        FTUEManager.Instance.blockExtraTrigger = true;
    }
}
