/*
 * Opens the get-staff window once its scene has loaded: after one frame it takes the window
 * handler from the handler object, passes it the scene model, then puts the canvas on the shared
 * UI camera when useUiCamera is set.
 */
using System;
using System.Collections;

public class GetStaffWindowSceneModel : BaseWindowSceneModel
{
    public string staffID;
    public int staffAmount;
    public bool firstCard;
    public Action onClose;

    public void OnClose()
    {
        if (onClose != null)
        {
            onClose();
        }
    }
}

public class GetStaffScreenSceneController : WindowSceneController
{
    #region UnityCustomWindow

    public override IEnumerator OnPostLoading()
    {
        yield return null;

        windowHandler = windowHandlerObject.GetComponent<IWindowHandler>();

        Type modelType = _sceneModel.GetType();

        // The exact-type check means a subclass of this model would not open the window.
        if (modelType == typeof(GetStaffWindowSceneModel))
        {
            var casted = _sceneModel as GetStaffWindowSceneModel;
            windowHandler.ShowWindow(casted);
        }

        //Setting camera for Canvas
        if (useUiCamera)
        {
            windowMainCanvas.renderMode = UnityEngine.RenderMode.ScreenSpaceCamera;
            windowMainCanvas.worldCamera = UiCameraHelper.s_uiCamera;
        }
    }

    public override void Update()
    {
    }

    #endregion UnityCustomWindow
}
