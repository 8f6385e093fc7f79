/*
 * Shows and hides a tray through Animator triggers and tracks how far the tray moves on screen as
 * seen by trayCamera. ShowTray must run before HideTray or deltaScreenPos, because it caches the
 * tray transform. HideTray records the screen position that the next deltaScreenPos measures from,
 * and each deltaScreenPos call moves that baseline forward.
 */
using UnityEngine;

public class TrayController :MonoBehaviour
{
    public Camera trayCamera;
    public float trayHideTime=2;
    public Animator trayAnimator;
    public GameObject trayObject;
    Transform _trayObjectTransform;
    Vector2 _lastScreenPos;
    bool _isShowing;
    
    public void ShowTray()
    {
        // Repeated calls while showing are ignored, so the Enter trigger is not set twice.
        if (!_isShowing)
        {
            trayAnimator.SetTrigger("Enter");
            _trayObjectTransform = trayObject.transform;
            _isShowing = true;
        }
    }

    public void HideTray()
    {
        _lastScreenPos = trayCamera.WorldToScreenPoint(_trayObjectTransform.position);
        trayAnimator.SetTrigger("Exit");
        _isShowing = false;
    }

    public Vector2 deltaScreenPos()
    {
        Vector2 currentScreenPos = trayCamera.WorldToScreenPoint(_trayObjectTransform.position);
        Vector2 retVal = currentScreenPos - _lastScreenPos;
        _lastScreenPos = currentScreenPos;
        return retVal;
    }

    public bool CheckOverTray(Vector2 screenPos)
    {
        RaycastHit hit;
        Ray ray = trayCamera.ScreenPointToRay(screenPos);

        // Casts up to 1000 units against the tray object's layer only, so anything on that layer
        // counts as over the tray.
        if (Physics.Raycast(ray, out hit, 1000, 1 << trayObject.layer))
        {
            return true;
        }
        return false;
    }

    public Vector2 GetFinalTrayPosition()
    {
        return new Vector2(-Screen.width, 0);
    }
}
