/*
 * Shows the staff level-up confirmation popup. The popup gets the current and new soft values and
 * their maxima, the time to level up and the cost from the LevelUpConfirmPopUpModel passed first
 * to ShowWindow, plus optional localized button labels. The confirm and close handlers run the
 * model's stored callback and then close the current additive scene. HideWindow only runs the
 * close callback.
 */
using ApplangaSDK.Unity;
using UnityEngine;

public class LevelUpConfirmPopUpWindowHandler : MonoBehaviour, IWindowHandler
{
    [SerializeField] private StaffDetailLevelUpConfirmPopUp _popup;
    
    private LevelUpConfirmPopUpModel _model;
    private System.Action _modelOnConfirm;
    private System.Action _modelOnClose;
    
    private void Awake ()
    {
        // The popup is hidden on load, so it only appears once ShowWindow fills it.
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
        _model = (LevelUpConfirmPopUpModel)args[0];
        _modelOnConfirm = _model.onConfirm;
        _modelOnClose = _model.onClose;

        string attentionMsg = _model.msgKey;
        
        string msg = Applanga.GetString(attentionMsg, attentionMsg);
        
        // The handler's own methods are passed rather than the model's callbacks, so closing the
        // scene always follows the model callback.
        _popup.Show(_model.CurrentSoft, _model.CurrentMaxSoft, _model.NewSoft, _model.NewMaxSoft , _model.TimeToLevelUp, _model.LevelUpCost, OnConfirmCallback, OnCloseCallback);
        
        // A null or empty key keeps whatever label the popup already has.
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
