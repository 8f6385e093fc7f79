/*
 * Empty SceneModel subclass used as the common base of window models.
 */
using SceneManagement;
using UnityEngine;
using UnityEngine.UI;

public class BaseWindowSceneModel : SceneModel
{

}
