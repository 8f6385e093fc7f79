/*
 * World-space HUD for one room, made up of a selection button, a selected highlight, an attention
 * highlight and an upgrade timer label. Init shows the selection container, sets the attention
 * highlight from HeadquartersManager, passes the completion and removal callbacks to the timer,
 * and subscribes the selection callback. The remembered attention flag decides whether pressing
 * and cancelling a selection hide and then restore that highlight.
 */
using UnityEngine;
using UnityEngine.UI;

namespace HeadquartersSystem
{
    public class RoomHUDController : MonoBehaviour
    {
        [Header("References")]
        [SerializeField]
        private Canvas _HUDCanvas = default;
        [SerializeField]
        private GameObject _selectionContainer = default;
        [SerializeField]
        private Button _selectionButton = default;

        [SerializeField]
        private RoomUpgradeProcessLabel _timerHandler = default;
        [SerializeField]
        private GameObject _selectedRoomHighlight = default;
        [SerializeField]
        private GameObject _attentionRoomHighlight = default;
        public System.Action OnSelectionAction;
        /// <summary>
        /// Whether attention should come back after a cancelled selection. It is cleared once an
        /// upgrade starts.
        /// </summary>
        private bool _wasAttentionHighlightEnabled;

        public void Init(RoomProfileData RoomData, System.Action OnRoomSelection, System.Action OnRoomUpgradeProcessCompleted, System.Action OnRoomUpgradeProcessRemoved)
        {
            _selectionContainer.SetActive(true);
            _selectedRoomHighlight.SetActive(false);

            CheckForAttentionHighlightUpdate(RoomData);

            _timerHandler.Init(RoomData, OnRoomUpgradeProcessCompleted, OnRoomUpgradeProcessRemoved);
            // Points the canvas at the headquarters main camera so the world-space HUD renders
            // against it.
            _HUDCanvas.worldCamera = HeadquartersInputCamera.GetMainCamera();

            // Uses +=, so calling Init twice makes a single press invoke both handlers.
            OnSelectionAction += OnRoomSelection;
        }

        private void OnDestroy()
        {
            // Drops all subscribers when the HUD is destroyed.
            OnSelectionAction = null;
        }

        public void CheckForAttentionHighlightUpdate(RoomProfileData RoomData)
        {
            // Attention is shown only when an upgrade can be unlocked for this room and none is
            // already under way.
            bool showAttention = Singleton<HeadquartersManager>.Instance.HasRoomUpgradeAvailable(RoomData.roomID) && !Singleton<HeadquartersManager>.Instance.HasRoomUpgradeInProgress(RoomData.roomID);
            _wasAttentionHighlightEnabled = showAttention;
            ToggleAttentionHighlight(_wasAttentionHighlightEnabled);
        }

        public void ToggleAttentionHighlight(bool enable)
        {
            _attentionRoomHighlight.SetActive(enable);
        }

        public void OnProcessStarted()
        {
            // Clearing the flag keeps a later cancel from showing attention again while the
            // upgrade runs.
            _wasAttentionHighlightEnabled = false;
            _timerHandler.StartTask();
        }

        public void OnProcessRushed()
        {
            _timerHandler.RushTask();
        }

        public void OnSelectionButtonPressed()
        {
            FTUEBlocker FTUE = GetComponent<FTUEBlocker>();
            // Ignored while an enabled first-time-flow blocker refuses the click.
            if (FTUE != null && FTUE.enabled && !FTUE.CanClick()) { return; }

            // Also ignored when native input is off or a zoom is in progress.
            if (!Singleton<InputSystem.InputManager>.Instance.NativeInputIsActive || Singleton<InputSystem.InputManager>.Instance.IsZooming)
            {
                return;
            }

            if (_wasAttentionHighlightEnabled)
            {
                ToggleAttentionHighlight(false);
            }

            _selectedRoomHighlight.SetActive(true);
            if (OnSelectionAction != null)
            {
                OnSelectionAction.Invoke();
            }
        }

        public void OnSelectionCanceled()
        {
            // Attention is restored only if it was showing before the selection.
            if (_wasAttentionHighlightEnabled)
            {
                ToggleAttentionHighlight(true);
            }

            _selectedRoomHighlight.SetActive(false);
        }
    }
}
