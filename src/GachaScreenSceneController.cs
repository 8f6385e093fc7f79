/*
 * Opens the gacha window once its scene loads. After waiting one frame, it finds the window
 * handler and passes it the scene model when that is a GachaWindowSceneModel. It can also make the
 * canvas render through the UI camera.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GachaScreenSceneController : WindowSceneController
{
    public override IEnumerator OnPostLoading()
    {
        yield return null;  //Wait for all other Awakes
        windowHandler = windowHandlerObject.GetComponent<IWindowHandler>();
        // This is an exact type comparison, so a subclass of GachaWindowSceneModel would not open
        // the window.
        var modelType = _sceneModel.GetType();  
        if (modelType == typeof(GachaWindowSceneModel))
        {
            var gachaData = _sceneModel as GachaWindowSceneModel;
            windowHandler.ShowWindow(gachaData);
        }

        if (useUiCamera)
        {
            windowMainCanvas.renderMode = RenderMode.ScreenSpaceCamera;
            windowMainCanvas.worldCamera = UiCameraHelper.s_uiCamera;
        }
    }

    public override void Update()
    {
    }
}
