/*
 * Tells the district scene whether to open the police station screen after loading.
 */
using SceneManagement;
using UnityEngine;

public class DistrictSceneModel : SceneModel
{
    public bool showPoliceStationPopup;
}
