/*
 * Scene model carrying one FTUETrigger; it derives directly from SceneModel, not from the window
 * base.
 */
using UnityEngine;
using UnityEngine.UI;

public class FTUEWindowSceneModel : SceneManagement.SceneModel
{
	public FTUETrigger trigger;
}
