/*
 * Shows the popup announcing that a staff member leveled up: the name, district, levels before and
 * after, and safety points from the LeveledUpPopUpModel passed first to ShowWindow. Only the close
 * handler is given to the popup; it runs the model's close callback and then closes the current
 * additive scene. HideWindow runs the same callback without closing anything.
 */
using ApplangaSDK.Unity;
using UnityEngine;

public class LeveledUpPopUpWindowHandler : MonoBehaviour, IWindowHandler
{
    [SerializeField] private StaffDetailLeveledPopUp _popup;
    
    private LeveledUpPopUpModel _model;
    private System.Action _modelOnConfirm;
    private System.Action _modelOnClose;
    
    private void Awake ()
    {
        // The popup is hidden on load, so nothing shows before ShowWindow.
        _popup.gameObject.SetActive(false);
    }

    public void HideWindow ()
    {
        if ( _modelOnClose != null )
        {
            _modelOnClose();
        }
    }

    public void ShowWindow(params object[] args)
    {
        _model = (LeveledUpPopUpModel)args[0];
        _modelOnConfirm = _model.onConfirm;
        _modelOnClose = _model.onClose;

        string attentionMsg = _model.msgKey;
        
        string msg = Applanga.GetString(attentionMsg, attentionMsg);
        
        // OnCloseCallback is the only handler passed, so the popup's button always ends in the
        // close path.
        _popup.Show(_model.StaffName, _model.DistrictName, _model.LevelBefore, _model.LevelAfter , _model.SafetyPoints, OnCloseCallback);
        
        // Button labels replace the popup's own only for non-empty keys.
        if (!string.IsNullOrEmpty(_model.confirmButtonKey))
        {
            _popup.SetButtonText(Applanga.GetString(_model.confirmButtonKey, _model.confirmButtonKey));
        }

        if (!string.IsNullOrEmpty(_model.closeButtonKey))
        {
            string btnCloseText = Applanga.GetString(_model.closeButtonKey, _model.closeButtonKey);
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
