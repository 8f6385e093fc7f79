using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Stops drawing what a full-screen window covers: TurnOff switches off every enabled camera
/// outside the window (the shared UI camera stays on), and TurnOn switches back on the cameras of
/// the latest TurnOff. Calls nest, so two windows opened in turn are undone in reverse order; a
/// TurnOn without a TurnOff does nothing.
/// </summary>
public static class ToggleActiveManager
{
    private static readonly Stack<List<Camera>> s_turnedOff = new Stack<List<Camera>>();

    public static void TurnOff(GameObject window)
    {
        List<Camera> cameras = new List<Camera>();

        foreach (Camera camera in Object.FindObjectsOfType<Camera>())
        {
            bool insideWindow = window != null && camera.transform.IsChildOf(window.transform);
            if (camera.enabled && !insideWindow && camera != UiCameraHelper.s_uiCamera)
            {
                camera.enabled = false;
                cameras.Add(camera);
            }
        }

        s_turnedOff.Push(cameras);
    }

    public static void TurnOn()
    {
        if (s_turnedOff.Count == 0)
        {
            return;
        }

        foreach (Camera camera in s_turnedOff.Pop())
        {
            // Cameras destroyed meanwhile, for example with their scene, are skipped.
            if (camera != null)
            {
                camera.enabled = true;
            }
        }
    }
}
