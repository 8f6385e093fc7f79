/*
 * Empty scene model for the debug scene; it adds nothing to SceneModel.
 */
using SceneManagement;

public class DebugSceneModel : SceneModel
{
}
