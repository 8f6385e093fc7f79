/*
 * Headquarters scene controller and its model. InitSequence runs its setup only once: it stores
 * the model, hands the UI camera to UiCameraHelper, initializes the view camera and then the
 * building controller that takes it, and may open the police station popup. It also hides the
 * store and energy buttons until the headquarters tutorial step is reached. A back transition
 * shows those buttons again once that step has been passed.
 */
using System.Collections;
using UnityEngine;

namespace HeadquartersSystem
{
    /// <summary>
    /// Scene model that asks the headquarters scene to open the police station popup on entry.
    /// </summary>
    public class HeadquartersSceneModel : SceneManagement.SceneModel
    {
        public bool showPoliceStationPopup;
    }

    public class HeadquartersSceneController : SceneManagement.SceneController
    {
        public HeadquartersBuildingController BuildingController;
        public HeadquartersInputCamera HeadquartersViewCamera;
        public PoliceStationHeadquartersHandler PoliceStationRankPopUpHandler;
        public Camera uiCamera;

        public override IEnumerator InitSequence(SceneManagement.SceneModel model)
        {
            if (!_isInitialized)
            {
                _sceneModel = model;
                UiCameraHelper.s_uiCamera = uiCamera;

                HeadquartersViewCamera.Init();
                // The view camera is initialized first because it is passed into the building
                // controller's Init.
                BuildingController.Init(HeadquartersViewCamera);

                // Any other SceneModel type casts to null, so the popup opens only for a
                // HeadquartersSceneModel with the flag set.
                HeadquartersSceneModel hqModel = _sceneModel as HeadquartersSceneModel;
                if (hqModel != null && hqModel.showPoliceStationPopup)
                {
                    PoliceStationRankPopUpHandler.OpenStationScreen();
                }

                // The status bar may be absent, so it is checked for null. Buttons hidden here
                // come back in OnBackTransition once the tutorial step is passed.
                if (Singleton<FTUEManager>.Instance.FtueStep < Constants.FTUE_CompletedHQTutorial && Singleton<StatusBarManager>.Instance != null)
                {
                    Singleton<StatusBarManager>.Instance.ActivateStoreButtons(false);
                    Singleton<StatusBarManager>.Instance.ActivateEnergyPlusButtons(false);
                }

                // Set last, so calling the sequence again skips all of the setup above.
                _isInitialized = true;
            }

            yield break;
        }

        public override IEnumerator OnPostLoading()
        {
            // Defers entirely to the base post-loading routine.
            yield return base.OnPostLoading();
        }

        public override void OnBackTransition()
        {
            // on Back transition, we need to re-appear the store buttons in case the stacked HUD has them hidden
            if (Singleton<FTUEManager>.Instance.FtueStep >= Constants.FTUE_CompletedHQTutorial && Singleton<StatusBarManager>.Instance != null)
            {
                Singleton<StatusBarManager>.Instance.ActivateStoreButtons(true);
                Singleton<StatusBarManager>.Instance.ActivateEnergyPlusButtons(true);
            }

            base.OnBackTransition();
        }
    }
}
