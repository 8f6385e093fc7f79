/*
 * Shows a confirmation popup for spending hard currency, with the localized message and the amount
 * as text. Like the generic handler, it stores the model's confirm and close callbacks and runs
 * them from its button handlers. It then closes its scene by passing its own model to
 * CloseAdditiveSceneBySceneModel, rather than closing whatever additive scene is current.
 */
using ApplangaSDK.Unity;
using UnityEngine;

public class HardCurrencyConfirmationPopupWindowHandler : Singleton<HardCurrencyConfirmationPopupWindowHandler>, IWindowHandler
{
    [SerializeField] private StaffDetailConfirmHardCurrencyPopUp _popup;
    
    private HardCurrencyConfirmationPopupModel _model;
    private System.Action _modelOnConfirm;
    private System.Action _modelOnClose;

    public void HideWindow ()
    {
        // This only runs the close callback; the caller closes the scene.
        if ( _modelOnClose != null )
        {
            _modelOnClose();
        }
    }

    public void ShowWindow(params object[] args)
    {
        _model = (HardCurrencyConfirmationPopupModel)args[0];
        _modelOnConfirm = _model.onConfirm;
        _modelOnClose = _model.onClose;

        string attentionMsg = _model.msgKey;
        
        string msg = Applanga.GetString(attentionMsg, attentionMsg);
        
        // Default ToString is used, so an amount of 50 shows as "50" with no currency formatting.
        string cash = _model.HardCurrencyAmount.ToString();
        
        _popup.Show(msg, cash, OnConfirmCallback, OnCloseCallback);
    }
    
    private void OnConfirmCallback ()
    {
        if ( _modelOnConfirm != null )
        {
            _modelOnConfirm();
        }
        
        // The model callback runs first, then this popup's scene closes, unless the callback closed it already.
        SceneManagement.SceneTransitionManager.Instance.CloseAdditiveSceneBySceneModel(_model);
    }
    
    private void OnCloseCallback ()
    {
        if ( _modelOnClose != null )
        {
            _modelOnClose();
        }
        
        // Same order as confirm: the callback first, then the close by model.
        SceneManagement.SceneTransitionManager.Instance.CloseAdditiveSceneBySceneModel(_model);
    }
}
