/*
 * Shows the notification popup for an unlocked room upgrade, taking its texts and callbacks from
 * the model passed as the first ShowWindow argument. A confirm or close press first runs the
 * model's matching callback and then closes the current additive scene. HideWindow runs only the
 * close callback.
 */
using System;
using UnityEngine;
using ApplangaSDK.Unity;

using SceneManagement;

namespace HeadquartersSystem
{
    /// <summary>
    /// Window Handler for a Notification upon a Room Upgrade Unlock
    /// </summary>
    public class RoomUpgradeUnlockedPopUpWindowHandler : MonoBehaviour, IWindowHandler
    {
        #region Variables
        [SerializeField]
        private RoomUpgradedUnlockedPopUp _popup;

        private RoomUpgradeUnlockedPopUpModel _model;

        // Callbacks
        private Action _modelOnConfirm;
        private Action _modelOnClose;
        #endregion

        #region MonoBehaviour
        private void Awake()
        {
            // The popup stays hidden until ShowWindow fills it and shows it.
            _popup.gameObject.SetActive(false);
        }
        #endregion

        #region IWindowHandler
        public void HideWindow()
        {
            if (_modelOnClose != null)
            {
                _modelOnClose();
            }
        }

        public void ShowWindow(params object[] args)
        {
            // args[0] must be a RoomUpgradeUnlockedPopUpModel; its callbacks are copied out for
            // the button handlers.
            _model = (RoomUpgradeUnlockedPopUpModel)args[0];

            _modelOnConfirm = _model.onConfirm;
            _modelOnClose = _model.onClose;

            // Title
            string msg = _model.msgKey;
            string descriptionText = ApplangaSDK.Unity.Applanga.GetString(msg, msg);

            _popup.Show(_model.RoomTitle, _model.NextUpgradeDesc, _model.NextUpgradeDescAmount, _model.RoomUnlocked, OnConfirmCallback, OnCloseCallback);

            // Text and Image
            if (!string.IsNullOrEmpty(_model.confirmButtonKey))
            {
                // Button labels are replaced only when a key is given, and each call passes null
                // for the other button.
                string confirmText = ApplangaSDK.Unity.Applanga.GetString(_model.confirmButtonKey, _model.confirmButtonKey);
                _popup.SetButtonText(confirmText, null);
            }

            if (!string.IsNullOrEmpty(_model.closeButtonKey))
            {
                string closeText = ApplangaSDK.Unity.Applanga.GetString(_model.closeButtonKey, _model.closeButtonKey);
                _popup.SetButtonText(null,closeText);
            }
        }
        #endregion

        #region Events
        private void OnConfirmCallback()
        {
            if (_modelOnConfirm != null)
            {
                _modelOnConfirm();
            }

            // The model's callback runs before the scene closes.
            Singleton<SceneTransitionManager>.Instance.CloseCurrentAdditiveScene();
        }

        private void OnCloseCallback()
        {
            if (_modelOnClose != null)
            {
                _modelOnClose();
            }

            Singleton<SceneTransitionManager>.Instance.CloseCurrentAdditiveScene();
        }
        #endregion
    }
}
