/*
 * Binds one HQ room's mesh to its HUD and to the shared management window. Init stores the room's
 * profile and asset configuration, spawns a HUD instance under the room, wires selection and
 * completion callbacks into it, and applies the saved asset choices. Selecting the room focuses
 * the camera and opens the window with this controller and three callbacks. Through them a picked
 * alternative is previewed, a confirmed one starts the upgrade, and a rush is handed to the HUD.
 * Deselecting, starting or finishing an upgrade reapplies the saved choices, which removes any
 * preview.
 */
using UnityEngine;
using UnityEngine.UI;

namespace HeadquartersSystem
{
    /// <summary>
    /// Controls the main behaviour of the room mesh and it's UI elements 
    /// </summary>
    public class RoomObjectController : MonoBehaviour
    {
        [Header("References")]
        [SerializeField]
        private GameObject RoomMeshContainer = null;
        [SerializeField]
        private RoomHUDController RoomHUD = null;

        [Header("Configuration")]
        [SerializeField, Tooltip("Position offset to apply to RoomInterior transform to force the camera to focus on a specific area of the room")]
        private Vector3 CameraFocusOffset = new Vector3(0f, 1f, 0f);

        private RoomConfigurationData.RoomBaseConfiguration _roomConfiguration;
        private RoomProfileData _roomProfileData = null;
        private RoomHUDController _roomHUDController = null;
        private UpgradeAlternativeObjectLoader _roomUpgradeObjLoader = null;
        /// <summary>
        /// Set in ShowManagementMenu and passed to the window, which casts them back in the same
        /// order.
        /// </summary>
        private System.Action<int> _onStateChangeTriggeredAction = null;
        private System.Action<int> _onStateAlternativeTriggeredAction = null;
        private System.Action _onStateRushTriggeredAction = null;
        private System.Action<Vector3> _onRoomSelectedAction = null;

        /// <summary>
        /// Raised after the manager has been told the upgrade finished and the saved assets were
        /// reapplied.
        /// </summary>
        public System.Action OnRoomUpgradeReady = null;

        public void Init(RoomProfileData roomData, System.Action<Vector3> onRoomSelected)
        {
            _roomProfileData = roomData;
            _roomConfiguration = Singleton<HeadquartersManager>.Instance.GetRoomConfiguration(_roomProfileData.roomID);
            _onRoomSelectedAction = onRoomSelected;

            // Every asset change goes through this loader, so the room must have one among its
            // children before any selection is applied.
            _roomUpgradeObjLoader = GetComponentInChildren<UpgradeAlternativeObjectLoader>();

            if (RoomHUD != null)
            {
                // The serialized HUD is a prefab. An instance is parented to this room with its
                // local layout kept, and given callbacks for selection, completion and
                // post-completion.
                GameObject roomHUDObject = Instantiate<RoomHUDController>(RoomHUD).gameObject;
                _roomHUDController = roomHUDObject.GetComponent<RoomHUDController>();

                _roomHUDController.transform.SetParent(transform, false);
                _roomHUDController.Init(_roomProfileData,OnRoomSelected, OnUpgradeCompleted, OnAfterUpgradeCompletion);
            }

            // Shows the saved asset choices as soon as the room is set up.
            SetInitialState();
        }

        private void SetInitialState()
        {
            SetSelectedUpgradeObjectsForCurrentLevel();
        }

        private void OnDestroy()
        {
            // Clears every stored callback, including the public OnRoomUpgradeReady.
            _onStateAlternativeTriggeredAction = null;
            _onStateChangeTriggeredAction = null;
            _onStateRushTriggeredAction = null;
            _onRoomSelectedAction = null;
            OnRoomUpgradeReady = null;
        }

        public RoomHUDController GetRoomHUDController()
        {
            return _roomHUDController;
        }

        public ERoomState GetRoomState()
        {
            return _roomProfileData.state;
        }

        public int GetRoomLevel()
        {
            return _roomProfileData.level;
        }

        public void OnRoomSelected()
        {
            if(_onRoomSelectedAction != null)
                _onRoomSelectedAction(RoomMeshContainer.transform.position + CameraFocusOffset);
            ShowManagementMenu();
        }

        /// <summary>
        /// Triggered when the management window was canceled by the player
        /// </summary>
        public void OnRoomDeselected()
        {
            // Reapplying the saved choices undoes any preview from OnUpgradeAlternativeSelected.
            // Then the HUD is told the selection was canceled.
            SetSelectedUpgradeObjectsForCurrentLevel();
            _roomHUDController.OnSelectionCanceled();
        }

        public void ShowManagementMenu()
        {
            _onStateAlternativeTriggeredAction = OnUpgradeAlternativeSelected;
            _onStateChangeTriggeredAction = OnUpgradeStarted;
            _onStateRushTriggeredAction = OnUpgradeRushed;

            // The array order must match the casts in RoomManagementWindowHandler.SetContextData,
            // so changing one side requires changing the other.
            Singleton<RoomManagementWindowHandler>.Instance.ShowWindow(new object[] { this, _roomProfileData , _roomConfiguration, _onStateAlternativeTriggeredAction, _onStateChangeTriggeredAction, _onStateRushTriggeredAction });
        }

        /// <summary>
        /// Gets the string path to the requested asset given the current level if the room
        /// </summary>
        private string GetUpgradeObjectForSelection(int roomLevel, int selectionIdx)
        {
            int levelAmount = _roomConfiguration.UpgradeAssetsConfiguration.Length;
            // Returns an empty string when the level has no asset entry or the index is past its
            // paths. For example, with 3 level entries, level 3 gives an empty string.
            if (levelAmount == 0 || levelAmount <= roomLevel)
            {
                return string.Empty;
            }
            RoomConfigurationData.RoomUpgradeConfiguration levelConfig = _roomConfiguration.UpgradeAssetsConfiguration[roomLevel];
            if(levelConfig.RoomElementAlternativePath.Count <= selectionIdx)
            {
                return string.Empty;
            }
            return levelConfig.RoomElementAlternativePath[selectionIdx];

        }

        /// <summary>
        ///  Apply the currently selected assets of every room element
        /// </summary>
        private void SetSelectedUpgradeObjectsForCurrentLevel()
        {
            int RoomElementsAmount = _roomProfileData.CurrentRoomAssetSelection.Count;
            for (int i = 0; i < RoomElementsAmount; i++)
            {
                // Passes each saved path to the loader in list order.
                SetCurrentUpgradeObject(_roomProfileData.CurrentRoomAssetSelection[i]);
            }
        }

        private void SetCurrentUpgradeObject(string pathToSelectedAlternative)
        {
            _roomUpgradeObjLoader.ApplyUpgradeSelection(pathToSelectedAlternative);
        }

        public void OnUpgradeAlternativeSelected(int optionSelected)
        {
            // Previews the asset of the next level, level + 1. An empty result leaves the room
            // unchanged.
            string pathToUpgradeObject = GetUpgradeObjectForSelection(_roomProfileData.level + 1, optionSelected);
            if (string.IsNullOrEmpty(pathToUpgradeObject))
            {
                return;
            }
            SetCurrentUpgradeObject(pathToUpgradeObject);
        }

        private void OnUpgradeStarted(int optionSelected)
        {
            // The manager is told first, then the saved selection is reapplied, replacing the
            // preview. Finally the HUD starts its process.
            Singleton<HeadquartersManager>.Instance.OnRoomUpgradeStarted(_roomProfileData.roomID, optionSelected);
            SetSelectedUpgradeObjectsForCurrentLevel();
            _roomHUDController.OnProcessStarted();
        }

        private void OnUpgradeCompleted()
        {
            // Reports completion to the manager, reapplies the saved assets, then raises
            // OnRoomUpgradeReady.
            Singleton<HeadquartersManager>.Instance.OnRoomUpgradeFinished(this._roomProfileData.roomID);
            SetSelectedUpgradeObjectsForCurrentLevel();
            if (OnRoomUpgradeReady != null) OnRoomUpgradeReady();
        }

        private void OnAfterUpgradeCompletion()
        {
            // Runs after the HUD has removed its finished process, so it lets the HUD recheck its
            // attention highlight for the room.
            _roomHUDController.CheckForAttentionHighlightUpdate(_roomProfileData);
        }

        private void OnUpgradeRushed()
        {
            _roomHUDController.OnProcessRushed();
        }

    }
}
