/*
 * Serializable progress record for one room: id, level, state, chosen asset paths, and the pending
 * upgrade's style name and duration. An upgrade runs as StartUpgrade, which stores the pending
 * style and seconds and sets Upgrading. It then ends with ApplyUpgrade, which sets Idle, writes
 * the pending style into the selection list and raises the level. The running timer is looked up
 * in TimeManager by roomID.
 */
using System.Collections.Generic;
using TimeManagement;

namespace HeadquartersSystem
{
    /// <summary>
    /// Holds main information for each HQ room in the player's progression
    /// </summary>
    [System.Serializable]
    public class RoomProfileData
    {
        public string roomID;

        //Ex: 0 for Repairs, 1 for 1stUpgrade,...N for Max Upgrade
        public int level;

        public ERoomState state;

        /// <summary>
        /// ApplyUpgrade writes slot level before incrementing, so the list must hold more entries
        /// than the room's level.
        /// </summary>
        public List<string> CurrentRoomAssetSelection = new List<string>();

        public string NextUpgradeStyleAlternativeName = string.Empty;
        public int UpgradeTimeLimit;

        public RoomProfileData(string Id)
        {
            roomID = Id;

            //Empty values for building
            level = 0;
            state = ERoomState.Idle;

            CurrentRoomAssetSelection.Clear();
            NextUpgradeStyleAlternativeName = string.Empty;
        }

        public void InitRoomAssetSelection(List<string> UpgradeOptions)
        {
            // Appends to the list, so a second call adds the entries again.
            CurrentRoomAssetSelection.AddRange(UpgradeOptions);
        }

        public void ChangeState(ERoomState newState)
        {
            state = newState;
        }

        public void StartUpgrade(string upgradeOptionSelectedName, int secondsToCompleteUpgrade)
        {
            SetOptionForUpgrade(upgradeOptionSelectedName);
            UpgradeTimeLimit = secondsToCompleteUpgrade;
            ChangeState(ERoomState.Upgrading);
        }

        /// <summary>
        /// For example, at level 0 the pending style name is written to slot 0 and the level
        /// becomes 1.
        /// </summary>
        public void ApplyUpgrade()
        {
            ChangeState(ERoomState.Idle);
            ApplyChangeOnUpgrade();
            level++;
        }

        public TimedTask GetUpgradeTask()
        {
            // The timer is keyed by roomID, the same key RoomUpgradeProcessLabel registers it
            // under.
            return TimeManager.Instance.GetTaskWithId(roomID);
        }

        public ERoomUpgradeState GetUpgradeTaskState()
        {
            TimedTask timerData = GetUpgradeTask();
            if (timerData == null)
                return ERoomUpgradeState.NotStarted;

            // No task means NotStarted, a running task means Running, and a stopped one means
            // ReadyToComplete.
            return timerData.IsRunning() ? ERoomUpgradeState.Running : ERoomUpgradeState.ReadyToComplete;
        }

        private void SetOptionForUpgrade(string newUpgradeStyleSelectionName)
        {
            NextUpgradeStyleAlternativeName = newUpgradeStyleSelectionName;
        }

        private void ApplyChangeOnUpgrade()
        {
            CurrentRoomAssetSelection[level] = NextUpgradeStyleAlternativeName;
        }

        public string GetAssetSelectedForLevel(int level)
        {
            // Takes a 1-based level: 1 reads slot 0. A level of 0 or one past the count gives an
            // empty string.
            if (level > 0 && level <= CurrentRoomAssetSelection.Count)
            {
                return CurrentRoomAssetSelection[level - 1];
            }
            return string.Empty;
        }
    }
}
