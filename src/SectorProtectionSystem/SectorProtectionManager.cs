using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SectorProtectionSystem
{
    /// <summary>
    /// Singleton class used to manage all the face up staffs
    /// </summary>
    public class SectorProtectionManager : Singleton<SectorProtectionManager>
    {
        /// Debug Bool to reset sector assignment savedata on app start
        public static bool resetData;

        /// Staff detail dropzone 
        public List<FigurineSlotController> FigurineSlots;

        /// set UI camera in order to manage input on world space canvas
        public Camera UICamera;

        /// <summary>
        /// Dictionary of sectorguid as key and staff uid as value, to persisent sector assignment
        /// </summary>
        [SaveSystem.SaveData]
        public Dictionary<string, SectorStaffData> StaffSectorAssignment;

        /// Internal flags ///
        private bool _initialized;

        /// <summary>
        /// Staff UIDs that a slot restored in the last RecoverSectorAssignment pass; Init uses it
        /// to find protecting staff with no slot behind them.
        /// </summary>
        private List<string> _sanityCheckIDS = new List<string>();

        #region PublicInterface

        /// <summary>
        /// Init the SectorProtection to resume all sectors assignment persisted in saves
        /// </summary>
        public void Init()
        {
            // Load the saved assignments first, so every later step in Init works on the persisted
            // dictionary rather than the empty one made in onAwake.
            Singleton<SaveSystem.SaveDataManager>.Instance.PartialLoad(Singleton<SectorProtectionManager>.Instance);

            /// @DEBUG Clear sector asssignment after profile upgrage before gacha reward/staff manager version ///
            if (resetData)
            {
                // Runs before the slots are restored, so cleared assignments are never resumed
                // onto a slot.
                MigrateSaveDataFromPreviousVersions();
                resetData = false;
            }

            foreach (FigurineSlotController slot in FigurineSlots)
            {
                slot.Init();
            }

            // Must run before the roster sweep below, which relies on _sanityCheckIDS being filled
            // by this call.
            RecoverSectorAssignment();

            foreach (var roster in Singleton<PlayerProfile>.Instance.StaffRoster)
            {
                // A staff marked busy protecting whose UID no slot restored has no sector behind
                // it, so it is set back to inactive.
                if (roster.Value.State == StaffSystem.EStaffStatus.Busy &&
                    roster.Value.BusyLevel == StaffSystem.EStaffBusyLevel.Protecting &&
                    !_sanityCheckIDS.Contains(roster.Key))
                {
                    Singleton<PlayerProfile>.Instance.SetStaffState(roster.Key, StaffSystem.EStaffStatus.Inactive, StaffSystem.EStaffBusyLevel.None);
                }
            }

            // Queued staff are unassigned only after slots are restored, since DeselectStaff acts
            // on a slot that already shows that staff.
            foreach (var staffUID in Singleton<StaffSystem.StaffManager>.Instance.QueuedUnassignStaff)
            {
                RemoveSectorAssigmentByStaff(staffUID);
            }

            // The queue is saved only when it held entries, so an empty queue costs no save.
            if (Singleton<StaffSystem.StaffManager>.Instance.QueuedUnassignStaff.Count > 0)
            {
                Singleton<StaffSystem.StaffManager>.Instance.QueuedUnassignStaff.Clear();
                Singleton<SaveSystem.SaveDataManager>.Instance.PartialSave(Singleton<StaffSystem.StaffManager>.Instance);
            }

            // Set last so OnApplicationPause does not recover assignments before Init has loaded
            // and swept them.
            _initialized = true;
        }

        public void Refresh()
        {
            var sectorAvailable = Singleton<DistrictsHandler>.Instance.GetSectorsAvailableForProtectionInDistrict();

            for (int i = 0; i < FigurineSlots.Count; i++)
            {
                FigurineSlotController slot = FigurineSlots[i];
                // A slot is locked when its index is at or past the sector count, or the HQ
                // tutorial is not done; with 3 sectors, slots 0 to 2 open and slot 3 on locks.
                slot.RefreshState(i >= sectorAvailable || Singleton<FTUEManager>.Instance.FtueStep < Constants.FTUE_CompletedHQTutorial);
            }

            RecoverSectorAssignment();
        }

        public void ForceBlur()
        {
            foreach (FigurineSlotController slot in FigurineSlots)
            {
                slot.GetComponent<FigurineSlotUIHelper>().OnBlur();
            }
        }

        #endregion PublicInterface

        /// <summary>
        /// Keeps the dictionary non-null when no save data exists, so TryGetValue and the indexer
        /// never hit a null map.
        /// </summary>
        protected override void onAwake()
        {
            if (StaffSectorAssignment == null)
            {
                // inizialize dictionary on singleton instace awake
                // if new data is founded this will be overrided
                StaffSectorAssignment = new Dictionary<string, SectorStaffData>();
            }
        }

        /// <summary>
        /// Method used to clear sector assignment for player profile older than selected value
        /// </summary>
        private void MigrateSaveDataFromPreviousVersions()
        {
            // Every profile older than 1.6.0 falls in at least one of these comparisons, so the
            // assignments are cleared for all of them.
            if (GameVersionComparer.Compare(Singleton<PlayerProfile>.Instance.olderVersionID, "1.3.0") < 0 || GameVersionComparer.Compare(Singleton<PlayerProfile>.Instance.olderVersionID, "1.5.0") < 0 || GameVersionComparer.Compare(Singleton<PlayerProfile>.Instance.olderVersionID, "1.6.0") < 0)
            {
                StaffSectorAssignment.Clear();
                Singleton<SaveSystem.SaveDataManager>.Instance.PartialSave(this);
            }
        }

        /// <summary>
        /// check and recover all sector assignment on app resume
        /// </summary>
        /// <param name="pause"></param>
        private void OnApplicationPause(bool pause)
        {
            // Resuming recovers assignments only after Init, since before that the save has not
            // been loaded into the dictionary.
            if (!pause && _initialized)
            {
                RecoverSectorAssignment();
            }
        }

        /// <summary>
        /// This method recovers storred sector assignments, so to render the staff over slot by slot linking 
        /// storred data
        /// </summary>
        public void RecoverSectorAssignment()
        {
            // Cleared each pass so the list holds only the staff that the current slots resumed.
            _sanityCheckIDS.Clear();
            foreach (FigurineSlotController slot in FigurineSlots)
            {
                SectorStaffData ssdata;
                // Slots with no saved entry leave ssdata null and stay untouched.
                StaffSectorAssignment.TryGetValue(slot.SectorSlotUID, out ssdata);

                if (ssdata != null)
                {
                    slot.ResumeFromData(ssdata);
                    _sanityCheckIDS.Add(ssdata.StaffUID);
                }
            }
        }

        /// <summary>
        /// store new secto assignemnt and persist in save
        /// AssignStaffController call this method to store new assignment
        /// </summary>
        /// <param name="ssdata"></param>
        public void StoreSectorAssignment(SectorStaffData ssdata)
        {
            // Entries with an empty sector or staff UID are dropped, so the dictionary never holds
            // a blank key or a blank staff.
            if (string.IsNullOrEmpty(ssdata.SectorUID) || string.IsNullOrEmpty(ssdata.StaffUID))
            {
                return;
            }
            // Gets slot GUID
            string sectorID = ssdata.SectorUID;

            // The sector UID is the key, so a new assignment replaces any earlier staff on the
            // same sector.
            StaffSectorAssignment[sectorID] = ssdata;

            // Persistence of data
            Singleton<SaveSystem.SaveDataManager>.Instance.PartialSave(this);
        }

        public void RemoveSectorAssignment(SectorStaffData ssdata)
        {
            if (string.IsNullOrEmpty(ssdata.SectorUID) || string.IsNullOrEmpty(ssdata.StaffUID))
            {
                return;
            }

            // Gets slot GUID
            string sectorID = ssdata.SectorUID;

            SectorStaffData foundData;
            StaffSectorAssignment.TryGetValue(sectorID, out foundData);
            // Removal goes by sector only; the staff UID in ssdata is not compared with the stored
            // one.
            if (foundData != null)
            {
                StaffSectorAssignment.Remove(sectorID);
            }

            // persiste le chiavi
            Singleton<SaveSystem.SaveDataManager>.Instance.PartialSave(this);
        }

        /// <summary>
        /// Finds the first sector holding this staff and tells its slot to deselect; the dictionary
        /// is not changed here, nor saved.
        /// </summary>
        public void RemoveSectorAssigmentByStaff(string staffUID)
        {
            var sectorUID = string.Empty;
            foreach (var item in StaffSectorAssignment)
            {
                if (item.Value.StaffUID == staffUID)
                {
                    sectorUID = item.Key;
                    break;
                }
            }

            if (!string.IsNullOrEmpty(sectorUID))
            {
                foreach (var slot in FigurineSlots)
                {
                    if (slot.SectorSlotUID == sectorUID)
                    {
                        slot.DeselectStaff();
                    }
                }
            }
        }
    }

    /// <summary>
    /// data class to whitch contains staff guid and sector guid in order to
    /// persist and resume sector assignment
    /// </summary>
    [Serializable]
    public class SectorStaffData
    {
        // key
        public string StaffUID = String.Empty;

        public string SectorUID = String.Empty;

        public float CurrentCashGenerated; //cash accumulated and not collected

        public bool FatigueStaff;
        /// <summary>
        /// Write-only alias: setting the pause date moves LastCycleDate.
        /// </summary>
        public DateTime LastPauseDate { set { LastCycleDate = value; } }
        public DateTime AssignmentStartDate;

        // cycle date is the time of last collect or last age up
        // itis overridden here and on store method because of the change from Include cash to exclude cash
        public DateTime LastCycleDate;

        public DateTime LastCollectDate;

        // Flag to indicate if cash at 90% analytics event has been sent
        public bool CashCapAnalyticsSent;


        private string _sectorMaxCashPushNotificationId;

        public string SectorMaxCashPushNotificationId
        {
            get { return _sectorMaxCashPushNotificationId; } set { _sectorMaxCashPushNotificationId = value; }
        }
    }
}
