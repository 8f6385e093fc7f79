/*
 * Generic controller for additive window scenes. InitSequence stores the scene model once.
 * OnPostLoading then finds the IWindowHandler on windowHandlerObject and calls ShowWindow with
 * arguments chosen by the model's exact runtime type. Most model types are passed whole, a few
 * pass selected fields, and a plain BaseWindowSceneModel passes none. On back navigation it asks
 * the handler to hide and then closes the scene by its model, unless transitions are busy or an
 * FTUE blocker forbids clicks.
 */
using System.Collections;
using System.Collections.Generic;
using SceneManagement;
using UnityEngine;

public class WindowSceneController : SceneController
{
    public GameObject windowHandlerObject;
    public Canvas windowMainCanvas;
    
    [Tooltip("If true it will use the UI Camera of the current Main Screen (CaseBoard or Map)")]
    public bool useUiCamera;
    
    /// <summary>
    /// Resolved from windowHandlerObject in OnPostLoading.
    /// </summary>
    protected IWindowHandler windowHandler;
    
    /// <summary>
    /// The same object as _sceneModel, used for the type dispatch and for closing by model.
    /// </summary>
    protected SceneModel _model;

    public override IEnumerator InitSequence (SceneModel model)
    {
        if ( _isInitialized == false )
        {
            _sceneModel = model;
            _model = _sceneModel;
            _isInitialized = true;
        }
        
        yield break;
    }
    
    public override IEnumerator OnPostLoading()
    {
        // Base post-loading finishes before the window is shown.
        yield return base.OnPostLoading();

        windowHandler = windowHandlerObject.GetComponent<IWindowHandler>();
        
        // This is an exact type comparison, so a subclass of a listed model matches none of the
        // branches and gets no ShowWindow call. For example, a class deriving from
        // GenericConfirmationPopupModel would fall through.
        if (_model.GetType() == typeof(PopUpWindowSceneModel))
        {
            PopUpWindowSceneModel model = _model as PopUpWindowSceneModel;
            // Handlers such as GenericConfirmationPopupWindowHandler cast args[0] back to their
            // model type, so the model itself must be the first argument.
            windowHandler.ShowWindow(model);    
        }
        else if (_model.GetType() == typeof(GenericConfirmationPopupModel))
        {
            GenericConfirmationPopupModel model = _model as GenericConfirmationPopupModel;
            windowHandler.ShowWindow(model);    
        }
        else if (_model.GetType() == typeof(BlockingErrorPopupModel))
        {
            BlockingErrorPopupModel model = _model as BlockingErrorPopupModel;
            windowHandler.ShowWindow(model);    
        }
        else if (_model.GetType() == typeof(LevelUpConfirmPopUpModel))
        {
            LevelUpConfirmPopUpModel model = _model as LevelUpConfirmPopUpModel;
            windowHandler.ShowWindow(model);    
        }
        else if (_model.GetType() == typeof(LeveledUpPopUpModel))
        {
            LeveledUpPopUpModel model = _model as LeveledUpPopUpModel;
            windowHandler.ShowWindow(model);    
        }
        else if (_model.GetType() == typeof(RCGWindowSceneModel))
        {
            RCGWindowSceneModel model = _model as RCGWindowSceneModel;
            // RCG and special consultant windows get three separate data arguments instead of the
            // model.
            windowHandler.ShowWindow(model.coreData, model.rcgAttributesDatabase, model.rcgOriginatorDatabase);
        }   
        else if (_model.GetType() == typeof(SpecialConsultantWindowSceneModel))
        {
            SpecialConsultantWindowSceneModel model = _model as SpecialConsultantWindowSceneModel;
            windowHandler.ShowWindow(model.coreData, model.rcgAttributesDatabase, model.rcgOriginatorDatabase);
        }
        else if (_model.GetType() == typeof(StaffDetailWindowSceneModel))
        {
            StaffDetailWindowSceneModel model = _model as StaffDetailWindowSceneModel;
            windowHandler.ShowWindow(model.staffCard);
        }
        else if (_model.GetType() == typeof (BriefingWindowSceneModel))
        {
            BriefingWindowSceneModel model = _model as BriefingWindowSceneModel;
            windowHandler.ShowWindow(model.windowHandler, model.staffAndClueRequirement);
        }
        else if (_model.GetType() == typeof (GachaWindowSceneModel))
        {
            GachaWindowSceneModel model = _model as GachaWindowSceneModel;
            windowHandler.ShowWindow(model);
        }
        else if (_model.GetType() == typeof(PoliceStationSceneModel))
        {
            PoliceStationSceneModel model = _model as PoliceStationSceneModel;
            windowHandler.ShowWindow(model.policeStationHandler);
        }
        else if (_model.GetType() == typeof(HardCurrencyConfirmationPopupModel))
        {
            HardCurrencyConfirmationPopupModel model = _model as HardCurrencyConfirmationPopupModel;
            windowHandler.ShowWindow(model);    
        }
        else if (_model.GetType() == typeof(TimedProcessModel))
        {
            TimedProcessModel model = _model as TimedProcessModel;
            windowHandler.ShowWindow(model);    
        }
        else if (_model.GetType() == typeof(RoomUpgradeUnlockedPopUpModel))
        {
            RoomUpgradeUnlockedPopUpModel model = _model as RoomUpgradeUnlockedPopUpModel;
            windowHandler.ShowWindow(model);    
        }
        else if (_model.GetType() == typeof(SectorLockedInfoPopUpModel))
        {
            SectorLockedInfoPopUpModel model = _model as SectorLockedInfoPopUpModel;
            windowHandler.ShowWindow(model);    
        }
        else if (_model.GetType() == typeof(BaseWindowSceneModel))
        {
            // A plain BaseWindowSceneModel shows the window with no arguments.
            windowHandler.ShowWindow();    
        }

        // When useUiCamera is on, the canvas switches to camera space on the shared UI camera;
        // otherwise it keeps its scene settings.
        if (useUiCamera)
        {
            windowMainCanvas.renderMode = RenderMode.ScreenSpaceCamera;
            windowMainCanvas.worldCamera = UiCameraHelper.s_uiCamera;
        }
    }

    public override void OnBackTransition()
    {
        // Back is ignored until the scene is initialized and while the transition manager is busy.
        if ( _isInitialized &&
            SceneManagement.SceneTransitionManager.Instance.IsAvailableForTransition() )
        {
            FTUEBlocker blocker = GetComponent<FTUEBlocker>();

            // An FTUE blocker that refuses clicks shows its narrative instead, and the window
            // stays open.
            if ( blocker != null && blocker.CanClick() == false )
            {
                FTUEManager.Instance.ShowBlockNarrative();

                return;
            }

			// HideWindow runs first, so handlers fire their close callbacks before the scene is
			// closed.
			windowHandler.HideWindow();
            SceneManagement.SceneTransitionManager.Instance.CloseAdditiveSceneBySceneModel(_model);
        }
    }
}
