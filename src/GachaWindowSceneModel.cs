/*
 * Carries the pack to open and an optional close callback, which OnClose runs if set.
 */
using System;
using SceneManagement;

public class GachaWindowSceneModel : BaseWindowSceneModel
{
    public string OpenGachaId;
    public Action onClose;

    public void OnClose()
    {
        if (onClose != null)
        {
            onClose.Invoke();
        }
    }
}
