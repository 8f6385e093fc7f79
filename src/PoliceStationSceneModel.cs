/*
 * Window scene model that passes one PoliceStationHandler to its scene.
 */
using SceneManagement;
using UnityEngine;
using UnityEngine.UI;

public class PoliceStationSceneModel : BaseWindowSceneModel
{
	public PoliceStationHandler policeStationHandler;
}
