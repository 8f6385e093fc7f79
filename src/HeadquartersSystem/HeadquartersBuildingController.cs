/*
 * Spawns the headquarters rooms into scene slots and drives the headquarters FTUE flow. Init must
 * run first: it keeps the camera used by FocusOnRoom, creates one room per entry in the manager's
 * room data, indexes them by room ID, and then picks which tutorial trigger to enable from the
 * tutorial room's state. StartFtueStep later subscribes CompleteFTUEStep to the event that ends a
 * given step, and each completion advances the narrative. OnFTUETriggerCompleted removes the
 * subscription that matches the stored step, so both calls must see the same _ftueState.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using NarrativesSystem;
using AnalyticsSystem;
using System.Linq;

namespace HeadquartersSystem
{
    public class HeadquartersBuildingController : MonoBehaviour
    {
        [Header("FTUE Configuration")]
        [SerializeField]
        private FTUETrigger[] _ftueTriggers;

        private bool                 _isInitialized;
        /// <summary>
        /// Room found under _roomIDForFTUEInteraction; it stays null if LoadRooms created no room
        /// with that ID.
        /// </summary>
        private RoomObjectController _ftueRoomObjectController;
        private RoomHUDController    _ftueRoomHUDController;
        private HeadquartersInputCamera _buildingCamera;

        [SerializeField]
        private List<Transform> _roomSlots = new List<Transform>();
        [SerializeField]
        private string _roomIDForFTUEInteraction = "RedOffice001";

        /// <summary>
        /// Rooms keyed by room ID and filled by LoadRooms; a repeated ID makes Dictionary.Add
        /// throw.
        /// </summary>
        private Dictionary<string, RoomObjectController> _roomObjects = new Dictionary<string, RoomObjectController>();

        /// <summary>
        /// Step last passed to StartFtueStep; it is -1 until the first call, which matches no
        /// branch in OnFTUETriggerCompleted.
        /// </summary>
        private int _ftueState = -1;

        #region PUBLIC FUNCTIONS
        /// <summary>
        /// Initial setup for the building
        /// </summary>
        public void Init(HeadquartersInputCamera sceneCamera)
        {
            _buildingCamera = sceneCamera;
            // Rooms must exist before CheckForFTUE runs, because it looks the tutorial room up in
            // _roomObjects.
            LoadRooms();
            CheckForFTUE();
            _isInitialized = true;
        }
        #endregion

        #region PRIVATE FUNCTIONS
        /// <summary>
        /// Loads the active room prefabs
        /// </summary>
        private void LoadRooms()
        {
            // Copies the values into a list so the loop can index them; slot assignment follows
            // the order in which the dictionary yields them.
            List<RoomProfileData> roomData = new List<RoomProfileData>(HeadquartersManager.Instance.RoomData.Values);

            for (int i = 0; i < roomData.Count; ++i)
            {
                string roomID = roomData[i].roomID;
                string prefabPath = HeadquartersManager.Instance.GetRoomConfiguration(roomID).PrefabPath;
                GameObject roomPrefab = UnityEngine.Resources.Load<GameObject>(prefabPath);

                // Each room gets FocusOnRoom as its callback, so a room can make the camera stored
                // by Init tween to a point.
                RoomObjectController room = UnityEngine.Object.Instantiate(roomPrefab, _roomSlots[i]).GetComponent<RoomObjectController>();
                room.Init(roomData[i], FocusOnRoom);
                _roomObjects.Add(roomID, room);
            }
        }

        /// <summary>
        /// Instructs the camera to focus on the given position
        /// </summary>
        /// <param name="targetPos"></param>
        public void FocusOnRoom(Vector3 targetPos)
        {
            _buildingCamera.ZoomToWorldPoint(targetPos);
        }
        #endregion

        /// <summary>
        /// Checks for currently available FTUE triggers.
        /// </summary>
        private void CheckForFTUE()
        {
            if (_ftueTriggers.Length == 0)
                return;

            // Players already at or past the completed-HQ-tutorial step skip the whole flow,
            // including the funnel event.
            if (FTUEManager.Instance.FtueStep >= Constants.FTUE_CompletedHQTutorial)
                return;

            AnalyticsManager.Instance.FTUEFunnelEvent(EFTUEFunnelStep.eStep17);

            RoomObjectController ftueRoom;
            if (_roomObjects.TryGetValue(_roomIDForFTUEInteraction, out ftueRoom))
            {
                _ftueRoomObjectController = ftueRoom;
                _ftueRoomHUDController = ftueRoom.GetRoomHUDController();
                _ftueRoomHUDController.GetComponent<FTUEBlocker>().enabled = false;
            }

            // Three cases pick the resume point: an upgrading room resumes at trigger 3. A room at
            // level 1 or more, or one in the default state after trigger 2 was seen, resumes at
            // trigger 4 once trigger 3 is unregistered and the step advanced. Anything else starts
            // at trigger 0 with every trigger reset.
            int defaultStepIndex = 0;

            // tracks the triggers ids that need to be reset
            List<string> triggerIDsToReseach = new List<string>();

            if (_ftueRoomObjectController.GetRoomState() == ERoomState.Upgrading)
            {
                // player maintenance screen
                defaultStepIndex = 3;
                triggerIDsToReseach.Add(_ftueTriggers[defaultStepIndex].GetTriggerID());
            }
            else
            {
                if ((_ftueRoomObjectController.GetRoomState() == default(ERoomState) &&
                    FTUEManager.Instance.SeenFTUEObjectCounter.ContainsKey(_ftueTriggers[2].TriggerID)) ||
                    (_ftueRoomObjectController.GetRoomLevel() >= 1))
                {
                    // collect
                    defaultStepIndex = 4;
                    triggerIDsToReseach.Add(_ftueTriggers[defaultStepIndex].GetTriggerID());
                    FTUEManager.Instance.UnregisterActiveFTUE(_ftueTriggers[3]);
                    FTUEManager.Instance.StepFtue();
                }
                else
                {
                    // intro
                    defaultStepIndex = 0;
                    for (int i = 0; i < _ftueTriggers.Length; i++)
                    {
                        triggerIDsToReseach.Add(_ftueTriggers[i].GetTriggerID());
                    }
                }
            }

            // Only the collected IDs are reset, and only the chosen trigger is then enabled and
            // evaluated.
            FTUEManager.Instance.ResetTriggers(triggerIDsToReseach.ToArray());

            _ftueTriggers[defaultStepIndex].enabled = true;
            _ftueTriggers[defaultStepIndex].EvaluateTrigger();
        }

        /// <summary>
        /// Executes the next steps required by the tutorial
        /// </summary>
        /// <param name="step">Step.</param>
        public void StartFtueStep(int step)
        {
            _ftueState = step;
            // Each step subscribes CompleteFTUEStep to the event that ends it; step 4 subscribes
            // nothing.
            if (_ftueState == 0)
            {
                _ftueRoomHUDController.OnSelectionAction += CompleteFTUEStep;
            }
            else if (_ftueState == 1)
            {
                RoomManagementWindowHandler.Instance.OnRepairButtonSelectedAction += CompleteFTUEStep;
            }
            else if (_ftueState == 2)
            {
                RoomManagementWindowHandler.Instance.OnStateChangeTriggeredAction += CompleteFTUEStep;
            }
            else if (_ftueState == 3)
            {
                // Step 3 presses the room's selection button itself, then waits for either a rush
                // or the room's upgrade becoming ready, whichever fires.
                _ftueRoomHUDController.OnSelectionButtonPressed();
                RoomManagementWindowHandler.Instance.OnStateRushTriggeredAction += CompleteFTUEStep;
                _ftueRoomObjectController.OnRoomUpgradeReady += CompleteFTUEStep;
            }
            else if (_ftueState == 4)
            {
            }
        }

        /// <summary>
        /// Trigger events for completed FTUE steps
        /// </summary>
        /// <param name="optionSelected">Option selected.</param>
        private void CompleteFTUEStep(int optionSelected)
        {
            // The option value is ignored; both overloads only advance the narrative, so events
            // with or without an int argument can share one handler name.
            NarrativesManager.Instance.PlayNextStep();
        }

        /// <summary>
        /// Trigger events for completed FTUE steps
        /// </summary>
        private void CompleteFTUEStep()
        {
            NarrativesManager.Instance.PlayNextStep();
        }

        /// <summary>
        /// Called when a FTUE Trigger component has completed its cycle
        /// </summary>
        public void OnFTUETriggerCompleted()
        {
            // Removes the handler that StartFtueStep added for the same _ftueState; if the state
            // changed in between, the earlier subscription stays attached.
            if (_ftueState == 0)
            {
                _ftueRoomHUDController.OnSelectionAction -= CompleteFTUEStep;
            }
            else if (_ftueState == 1)
            {
                RoomManagementWindowHandler.Instance.OnRepairButtonSelectedAction -= CompleteFTUEStep;
            }
            else if (_ftueState == 2)
            {
                RoomManagementWindowHandler.Instance.OnStateChangeTriggeredAction -= CompleteFTUEStep;

                // The blocker is switched off only around HideWindow and switched back on right
                // after.
                RoomManagementWindowHandler.Instance.ToggleFTUEBlocker(false);
                RoomManagementWindowHandler.Instance.HideWindow();
                RoomManagementWindowHandler.Instance.ToggleFTUEBlocker(true);
            }
            else if (_ftueState == 3)
            {
                RoomManagementWindowHandler.Instance.OnStateRushTriggeredAction -= CompleteFTUEStep;
                _ftueRoomObjectController.OnRoomUpgradeReady -= CompleteFTUEStep;
                RoomManagementWindowHandler.Instance.HideWindow();
            }

            // Runs for every state, including 4 and the initial -1.
            FTUEManager.Instance.ExtraEnableEvent();
        }
    }
}
