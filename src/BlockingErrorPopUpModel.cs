/*
 * Carries a message key, close callback, bool event listener and optional close-button key.
 */
using System;
using SceneManagement;

public class BlockingErrorPopupModel : BaseWindowSceneModel
{
    public string msgKey;
    public Action onClose;
    public EventListenerWrapper<bool> eventListener;

    // Optional.
    public string closeButtonKey;
}
