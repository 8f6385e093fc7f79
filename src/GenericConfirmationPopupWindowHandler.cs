/*
 * Shows a localized message popup, with confirm and close buttons or with close only, for the
 * GenericConfirmationPopupModel passed as the first ShowWindow argument. The model's callbacks are
 * copied into fields so that both button handlers and HideWindow can call them. Each button
 * handler runs its callback and then closes the current additive scene.
 */
using ApplangaSDK.Unity;
using UnityEngine;

public class GenericConfirmationPopupWindowHandler : Singleton<GenericConfirmationPopupWindowHandler>, IWindowHandler
{
    [SerializeField] private PopupHandler _popup;
    
    private GenericConfirmationPopupModel _model;
    private System.Action _modelOnConfirm;
    private System.Action _modelOnClose;

    private void Awake ()
    {
        // The popup is deactivated on load, so nothing shows before ShowWindow fills it.
        _popup.gameObject.SetActive(false);
    }

    public void HideWindow ()
    {
        // HideWindow only runs the close callback. The caller closes the scene;
        // WindowSceneController.OnBackTransition does this right after.
        if ( _modelOnClose != null )
        {
            _modelOnClose();
        }
    }

    public void ShowWindow(params object[] args)
    {
        _model = (GenericConfirmationPopupModel)args[0];
        _modelOnConfirm = _model.onConfirm;
        _modelOnClose = _model.onClose;

        string attentionMsg = _model.msgKey;
        
        // The key is passed as the default value, so an untranslated key is shown as itself.
        string msg = Applanga.GetString(attentionMsg, attentionMsg);
        
        // Without a confirm callback the single-callback overload is used, so no confirm handler
        // is wired.
        if (_modelOnConfirm != null)
        {
            _popup.Show(msg, OnConfirmCallback, OnCloseCallback);
        }
        else
        {
            _popup.Show(msg, OnCloseCallback);
        }
        
        // A null or empty key leaves the popup's existing button label in place.
        if (!string.IsNullOrEmpty(_model.confirmButtonKey))
        {
            _popup.SetButtonText(Applanga.GetString(_model.confirmButtonKey, _model.confirmButtonKey));
        }

        if (!string.IsNullOrEmpty(_model.closeButtonKey))
        {
            string btnCloseText = Applanga.GetString(_model.closeButtonKey, _model.closeButtonKey);
            // The close label goes in the second argument.
            _popup.SetButtonText(null, btnCloseText);
        }
    }
    
    private void OnConfirmCallback ()
    {
        if ( _modelOnConfirm != null )
        {
            _modelOnConfirm();
        }
        
        SceneManagement.SceneTransitionManager.Instance.CloseCurrentAdditiveScene();
    }
    
    private void OnCloseCallback ()
    {
        if ( _modelOnClose != null )
        {
            _modelOnClose();
        }
        
        SceneManagement.SceneTransitionManager.Instance.CloseCurrentAdditiveScene();
    }
}
