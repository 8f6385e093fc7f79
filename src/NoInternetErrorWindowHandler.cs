/*
 * Blocking no-internet error popup. ShowWindow subscribes to the model's eventListener and shows
 * the message key with a close button. Pressing the button turns on a wait state and runs the
 * model's close callback. Each later event either clears the wait state while an error remains or,
 * when none remains, unsubscribes and closes the scene by its model.
 */
using System;
using ApplangaSDK.Unity;
using UnityEngine;

public class NoInternetErrorWindowHandler : Singleton<NoInternetErrorWindowHandler>, IWindowHandler
{
    [SerializeField] private BlockingErrorPopup _popup;

    private BlockingErrorPopupModel _model;
    private Action _modelOnClose;

    public void HideWindow ()
    {
        // Unsubscribing first keeps a later event from calling HideWindow again on a popup that is
        // closing.
        _model.eventListener.Listener -= ErrorCheckCallback;
        SceneManagement.SceneTransitionManager.Instance.CloseAdditiveSceneBySceneModel(_model);
    }

    public void ShowWindow(params object[] args)
    {
        _model = (BlockingErrorPopupModel)args[0];
        
        string attentionMsg = _model.msgKey;
        _model.eventListener.Listener += ErrorCheckCallback;

        _modelOnClose = _model.onClose;
        
        // The key is passed as-is; unlike the other handlers, no Applanga lookup is done here for
        // the message.
        _popup.Show(attentionMsg, OnCloseDecorator);
        
        if (!string.IsNullOrEmpty(_model.closeButtonKey))
        {
            string btnCloseText = Applanga.GetString(_model.closeButtonKey, _model.closeButtonKey);
            _popup.SetButtonText(null, btnCloseText);
        }
    }
    
    private void OnCloseDecorator ()
    {
        // The wait state stays on until ErrorCheckCallback reports the next result.
        _popup.ActiveWait(true);
        
        if ( _modelOnClose != null )
        {
            _modelOnClose();
        }
    }

    void ErrorCheckCallback(bool hasError)
    {
        if (hasError)
        {
            _popup.ActiveWait(false);
        }
        else
        {
            HideWindow();
        }
    }
}
