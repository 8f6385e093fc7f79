/*
 * Lets PopupHandler act as a window handler. The first argument must be a PopUpWindowSceneModel,
 * whose description and callbacks are shown.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PopUpWindowController : PopupHandler, IWindowHandler
{
    public void ShowWindow(params System.Object[] args)
    {
        PopUpWindowSceneModel sceneModel = (PopUpWindowSceneModel) args[0];
        Show(sceneModel.Description, sceneModel.OnComplete,sceneModel.OnCancel);
    }

    public void HideWindow()
    {
        Close();
    }
}
