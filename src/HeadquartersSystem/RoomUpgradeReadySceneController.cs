/*
 * Fills a room-upgrade screen from its scene model once, on the first InitSequence call: the
 * localized room name and image, the next-upgrade description, the latest upgrade and the list of
 * upcoming upgrade images. When no upcoming images exist, the description becomes the max-level
 * text and the next-upgrade elements are hidden. Closing the screen closes the current additive
 * scene and then runs the model's OnClose callback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ApplangaSDK.Unity;

using SceneManagement;

namespace HeadquartersSystem
{
    // Scene Controller
    public class RoomUpgradeReadySceneController : SceneController
    {
        #region Variables
        [SerializeField]
        private Text _roomNameLabel;
        [SerializeField]
        private Text _nextUpgradeLabel;

        [SerializeField]
        private Image _roomImage;

        [SerializeField]
        private GameObject _latestUpgradeElementsContainer;
        [SerializeField]
        private Transform _latestUpgradeContainer;

        [SerializeField]
        private GameObject[] _nextUpgradeElements;
        [SerializeField]
        private GameObject _contentAlternativePrefab;
        [SerializeField]
        private Transform _contentAlternativesAnchor;

        private RoomUpgradeReadySceneModel _roomUpgradeReadySceneModel;

        /// <summary>
        /// Localization key for the text shown once no further upgrades exist.
        /// </summary>
        private const string c_maxLevelReached = "UI.HQ.MaxLevelReached";
        #endregion

        #region SceneController
        public override IEnumerator InitSequence(SceneModel model)
        {
            // Data
            if (!_isInitialized)
            {
                // Later InitSequence calls keep the first model and don't rebuild the items.
                _sceneModel = model;
                _roomUpgradeReadySceneModel = model as RoomUpgradeReadySceneModel;

                // Load HUD Info
                InitRoomData();
                _isInitialized = true;
            }

            yield break;
        }

        private void InitRoomData()
        {
            // Each lookup passes the key as its own fallback text.
            _roomNameLabel.text = ApplangaSDK.Unity.Applanga.GetString(_roomUpgradeReadySceneModel.RoomNameKey, _roomUpgradeReadySceneModel.RoomNameKey);

            // Load Image
            Sprite sprite = Resources.Load<Sprite> (_roomUpgradeReadySceneModel.RoomImagePath);
            _roomImage.sprite = sprite;

            // Next UpgradeDescription
            string upgradeDescStr = ApplangaSDK.Unity.Applanga.GetString(_roomUpgradeReadySceneModel.NextUpgradeDescKey, _roomUpgradeReadySceneModel.NextUpgradeDescKey);
            // The localized description is a format string; the upgrade amount fills its
            // placeholder.
            _nextUpgradeLabel.text = string.Format(upgradeDescStr, _roomUpgradeReadySceneModel.NextUpgradeDescAmount);

            // Latest Upgrade
            if (_roomUpgradeReadySceneModel.LevelAchieved == 1)
            {
                // Level 1 has no earlier upgrade, so the latest-upgrade section is hidden; any
                // other level adds one item with the latest image.
                _latestUpgradeElementsContainer.SetActive(false);
            }
            else
            {
                UpgradeAlternativeHUDHandler item = null;
                item = Instantiate<GameObject>(_contentAlternativePrefab).GetComponent<UpgradeAlternativeHUDHandler>();
                // Passing false keeps the prefab's local layout values under the new parent.
                item.transform.SetParent(_latestUpgradeContainer, false);

                item.Init (_roomUpgradeReadySceneModel.LatestUpgradeImage);
            }

            // Next Upgrades
            int itemCount = _roomUpgradeReadySceneModel.NextUpgradeImages.Count;

            // One item is added per upcoming image; an empty list is treated as the room being at
            // its last level.
            if (itemCount > 0)
            {
                for (int i = 0; i < itemCount; i++)
                {
                    UpgradeAlternativeHUDHandler item = null;
                    item = Instantiate<GameObject>(_contentAlternativePrefab).GetComponent<UpgradeAlternativeHUDHandler>();
                    item.transform.SetParent(_contentAlternativesAnchor, false);

                    item.Init(_roomUpgradeReadySceneModel.NextUpgradeImages[i]);
                }
            }
            else
            {
                // This replaces the description set above.
                _nextUpgradeLabel.text = ApplangaSDK.Unity.Applanga.GetString(RoomUpgradeReadySceneController.c_maxLevelReached, RoomUpgradeReadySceneController.c_maxLevelReached);
                for (int i = 0, count = _nextUpgradeElements.Length; i < count; i++)
                {
                    _nextUpgradeElements[i].SetActive(false);
                }
            }
        }
        #endregion

        #region Events
        public void OnButtonClose()
        {
            CloseScene();
        }
        #endregion

        #region Public
        /// <summary>
        /// Closes the current additive scene
        /// </summary>
        public void CloseScene()
        {
            // The scene is closed first, and the model's callback, if any, runs after that.
            var ctm = SceneManagement.SceneTransitionManager.Instance;

            // Cerrar la escena y hacer un callback si es necesario
            ctm.CloseCurrentAdditiveScene();

            // Modelo tiene un callback
            if (_roomUpgradeReadySceneModel.OnClose != null)
            {
                _roomUpgradeReadySceneModel.OnClose();
            }
        }

        /// <summary>
        /// The scene has already played the out animation (e.g. when pressing an exit button)
        /// </summary>
        public override void OnBackTransition()
        {
        }
        #endregion
    }
}
