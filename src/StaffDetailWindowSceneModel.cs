/*
 * Window model carrying one staff card for a detail scene.
 */
using SceneManagement;
using StaffSystem;
using UnityEngine;
using UnityEngine.UI;

public class StaffDetailWindowSceneModel : BaseWindowSceneModel
{
    public StaffMemberDatabase.StaffCard staffCard;
}
