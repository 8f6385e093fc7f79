/*
 * Window handler that keeps the callbacks of the GenericConfirmationPopupModel in args[0] and
 * registers with the district scene; on hide it runs the close callback if one is set, unregisters
 * and closes the current additive scene.
 */
using SceneManagement;
using UnityEngine;

public class SectorCompletedPopUp : MonoBehaviour, IWindowHandler {

    GenericConfirmationPopupModel _model;

    System.Action _modelOnConfirm;
    System.Action _modelOnClose;

    public void ShowWindow(params object[] args)
    {
        _model = (GenericConfirmationPopupModel)args[0];

        _modelOnConfirm = _model.onConfirm;
        _modelOnClose = _model.onClose;

        DistrictSceneController.RegisterWindowHandler(this);
    }

    public void HideWindow()
    {
        // Null when the model had no onClose, in which case only unregistering and closing happen.
        if (_modelOnClose != null)
        {
            _modelOnClose();
        }

        DistrictSceneController.UnregisterWindowHandler(this);
        SceneTransitionManager.Instance.CloseCurrentAdditiveScene();
    }
}
