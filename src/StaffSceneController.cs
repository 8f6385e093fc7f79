/*
 * Refreshes the staff detail window, held as windowHandler, each time this scene regains focus.
 */
using UnityEngine;
using SceneManagement;
using UnityEngine.UI;
using StaffSystem;

public class StaffSceneController : WindowSceneController
{
    public override void OnFocus()
    {
        var detailwindow = windowHandler as StaffDetailWindow;
        detailwindow.RefreshStaffInfo();
    }
}
