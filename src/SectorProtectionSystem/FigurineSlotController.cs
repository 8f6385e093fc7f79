/*
 * Lets one staff member be assigned to a sector slot, where they build up cash over time.
 * AssignStaff creates a SectorStaffData record, marks the staff busy and stores the record with
 * SectorProtectionManager. ResumeFromData rebuilds the same state from a stored record and credits
 * the whole cycles that elapsed in the meantime. While a staff member is assigned, Update adds one
 * CashGenerationRate per MinutesToCycle minutes, up to MaxCashGeneration, and only once the parent
 * sector is completed and upgraded. CollectCash pays out and resets the record, DeselectStaff
 * collects and releases the staff, and a push notification is kept scheduled for the moment the
 * cap is reached.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using AnalyticsSystem;
using ApplangaSDK.Unity;
using ParticleVFX;
using PushNotifications;
using SceneManagement;
using StaffSystem;
using static StaffSystem.StaffMemberDatabase;
using TimeManagement;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SectorProtectionSystem
{
    /// <summary>
    /// Serves as the staff tray's context through IBriefingWindowHandler, so choices made in the
    /// tray come back through SelectStaffMember and ClearStaffSelected.
    /// </summary>
    public class FigurineSlotController : MonoBehaviour, IBriefingWindowHandler
    {
        /// <summary>
        /// Per-state frame handler; Update picks one from _internalUpdates by the current state.
        /// </summary>
        public delegate void FigurineUpdate();

        public SectorPresenter ParentSector;
        [NonSerialized]
        public string SectorSlotUID = string.Empty;
        /// <summary>
        /// Length of one cash cycle in minutes. calculateCash, ResumeFromData and AssignedUpdate
        /// all count only whole cycles of this length.
        /// </summary>
        public int MinutesToCycle = 2;
        /// <summary>
        /// Minimum fill, as a percent of MaxCashGeneration, before a collect pays out; with the
        /// default 10 and a cap of 500, at least 50 must have built up.
        /// </summary>
        public int MinimalPercentToCollect = 10;

        [NonSerialized]
        public SectorStaffData SSData;

        /// <summary>
        /// Fill as a fraction of the cap, 0 to 1. ResumeFromData and AssignedUpdate refresh it,
        /// CollectCash zeroes it, and the UI helper reads it to decide on the collect button and
        /// the full-coin animation.
        /// </summary>
        [NonSerialized]
        public float CashGeneratedPercent;

        [NonSerialized]
        [Obsolete]
        public float StaffEnergyPercent = 1f;

        [TooltipAttribute("Hours, minutes and seconds to set as the time of the last cycle date when a sector is completed. Intended to generate an initial amount of cash as soon as the sector is first upgraded.")]
        public Vector3 ForcedElapsedTimeSectorCompleted = new Vector3(-120f, 0f, 0f);

        [SerializeField]
        private FigurineSlotUIHelper _uiHelper;

        private StaffCard _staffCard;
        private FigurineSlotController.FigurineUpdate[] _internalUpdates;
        private ESectorState _currentState;
        private TaskRequirement _requirements;
        /// <summary>
        /// Set once the cash reaches the cap. When the cash later drops below the cap, the next
        /// update restarts the cycle clock at the current time instead of crediting the time the
        /// slot spent full.
        /// </summary>
        private bool _staffEmpty;
        private bool _canGenerateCash;

        public float MaxStaffCapacity
        {
            get
            {
                return _staffCard.MaxCashGeneration;
            }
        }

        /// <summary>
        /// True only while staff is assigned and the cash is still below the cap.
        /// </summary>
        public bool IsProtecting
        {
            get
            {
                return _currentState == ESectorState.eAssigned && SSData.CurrentCashGenerated < _staffCard.MaxCashGeneration;
            }
        }

        public bool IsStaffAssigned
        {
            get
            {
                return _currentState == ESectorState.eAssigned;
            }
        }

        private void Awake()
        {
            // Update indexes this array by (int)_currentState, so the slot order has to match
            // ESectorState's values: disabled, empty, assigned.
            _internalUpdates = new FigurineUpdate[3];
            _internalUpdates[0] = new FigurineUpdate(DisabledUpdate);
            _internalUpdates[1] = new FigurineUpdate(EmptyUpdate);
            _internalUpdates[2] = new FigurineUpdate(AssignedUpdate);
            // Looked up in the parent hierarchy at Awake, replacing any value set in the
            // inspector.
            ParentSector = GetComponentInParent<SectorPresenter>();
            // Requirements handed to the staff tray in ShowTray: energy 1, one staff member, and
            // one slot with level requirement 1 and type None.
            _requirements = new TaskRequirement
            {
                EnergyRequirement = 1,
                StaffAmountRequirement = 1,
                SlotsRequirements = new List<StaffRequirement>
                {
                    new StaffRequirement
                    {
                        LevelRequirement = 1,
                        TypeRequirement = EStaffType.None
                    }
                }
            };
        }

        public void Init()
        {
            // Reads ParentSector, so it depends on Awake having already run.
            SectorSlotUID = ParentSector.FullID;
            RefreshState();
        }

        /// <summary>
        /// With lockProtection the slot is disabled, and its blocked visual shows only when the
        /// parent sector isn't Locked. Otherwise a slot without staff is made empty and an assigned
        /// slot is left as it is.
        /// </summary>
        public void RefreshState(bool lockProtection = false)
        {
            if (lockProtection)
            {
                ChangeState(ESectorState.eDisabled, ParentSector.State != SectorPresenter.SectorState.Locked);
            }
            else if (_currentState != ESectorState.eAssigned)
            {
                ChangeState(ESectorState.eEmpty, true);
            }
        }

        #region IBriefingWindowHandler implementation

        public bool IsStaffSelected(string UID)
        {
            return _staffCard != null && UID == _staffCard.UID;
        }

        /// <summary>
        /// Picking the card that is already assigned deselects it, so _staffCard is checked
        /// afterwards before the card is marked as selected. The tray stays open when the pick came
        /// from a drag-and-drop, since WasCardDroped is true only during OnDrop.
        /// </summary>
        public void SelectStaffMember(StaffCardController card)
        {
            AssignStaff(card.Staff);
            if (_staffCard != null)
            {
                StaffTrayWindowHandler.Instance.SetStaffAsSelected(card, true);
            }
            if (!_uiHelper.WasCardDroped && _staffCard != null)
            {
                HideTray();
            }
        }

        public void SetActive(bool isActive)
        {
        }// NO-OP

        public void ClearStaffSelected()
        {
            DeselectStaff();
        }

        public bool AreAllSlotsSelected()
        {
            return _staffCard != null;
        }

        #endregion

        #region FigurineController details
        /// <summary>
        /// Points the tray's context at this slot before refreshing or opening it, so whatever is
        /// picked in the tray is routed back here.
        /// </summary>
        public void ShowTray()
        {
            StaffTrayWindowHandler.Instance.ChangeTriggeringContext(this);
            if (StaffTrayWindowHandler.Instance.IsOpen)
            {
                StaffTrayWindowHandler.Instance.Refresh();
            }
            else
            {
                StaffTrayWindowHandler.Instance.ShowWindow(this, _requirements);
            }
            if (_staffCard != null)
            {
                StaffTrayWindowHandler.Instance.SetStaffAsSelected(_staffCard, true);
            }
        }

        public void HideTray()
        {
            if (StaffTrayWindowHandler.Instance != null)
            {
                StaffTrayWindowHandler.Instance.HideWindow();
            }
        }

        public void UpdateUI()
        {
            if (_staffCard == null)
            {
                return;
            }
            _uiHelper.UpdateUI();
        }

        /// <summary>
        /// Assigning the staff already in the slot toggles them off. A different staff member
        /// replaces the current one through DeselectStaff, so the earlier staff's cash is collected
        /// and their state is released first.
        /// </summary>
        public void AssignStaff(StaffCard staff)
        {
            if (staff == null)
            {
                return;
            }
            if (IsStaffSelected(staff.UID))
            {
                DeselectStaff();
                return;
            }
            if(_currentState == ESectorState.eAssigned)
            {
                DeselectStaff();
            }
            // Removing the handler before adding it keeps it from being subscribed twice when
            // staff is reassigned.
            PlayerProfile.Instance.OnStaffModified -= UpdateUI;
            PlayerProfile.Instance.OnStaffModified += UpdateUI;
            _staffCard = staff;
            staff.RosterPointer.StatusInfo = Applanga.GetString(PlayerProfile.Instance.SectorProtectionMessageKey, PlayerProfile.Instance.SectorProtectionMessageKey);
            PlayerProfile.Instance.SetStaffState(_staffCard.UID, EStaffStatus.Busy, EStaffBusyLevel.Protecting);
            // Each assignment starts a fresh record, with every date set to the current time and
            // no cash, so nothing carries over from the previous staff member.
            SSData = new SectorStaffData()
            {
                AssignmentStartDate = TimeManager.Instance.GetCurrentTime(),
                LastCycleDate = TimeManager.Instance.GetCurrentTime(),
                LastCollectDate = TimeManager.Instance.GetCurrentTime(),
                SectorUID = SectorSlotUID,
                StaffUID = staff.UID,
                CurrentCashGenerated = 0,
                FatigueStaff = false
            };
            // Called only after SSData exists, because TriggerPushNotification returns early
            // without a record.
            TriggerPushNotification(PushNotificationIdentifier.ProtectionSlotMaxCash);
            SectorProtectionManager.Instance.StoreSectorAssignment(SSData);
            _uiHelper.UpdateStaffInfo(staff, staff.RosterPointer);
            _uiHelper.ShowFigurine(_staffCard.FigurinePrefab);
            ChangeState(ESectorState.eAssigned);
            DistrictsHandler.Instance.RefreshDistrictsCaseGeneration();
            _staffEmpty = false;
            // Adds one protection to the district's mission progress; DeselectStaff subtracts one.
            PoliceStationManager.Instance.AddMissionProgressToCurrentDistrict(EMissionTypes.eProtection, 1f);
        }

        /// <summary>
        /// Does nothing when no staff record exists. Otherwise it resets LastCycleDate to now plus
        /// ForcedElapsedTimeSectorCompleted.
        /// </summary>
        public void OnSectorCompleted()
        {
            if (SSData != null)
            {
                SSData.LastCycleDate = TimeManager.Instance.GetCurrentTime();

                int hours = (int)ForcedElapsedTimeSectorCompleted.x;
                int minutes = (int)ForcedElapsedTimeSectorCompleted.y;
                int seconds = (int)ForcedElapsedTimeSectorCompleted.z;
                SSData.LastCycleDate = SSData.LastCycleDate.Add(new TimeSpan(hours, minutes, seconds));
            }
        }

        public void CollectCash()
        {
            // Pays out nothing below MinimalPercentToCollect percent of the cap: with 10 and a cap
            // of 500, 49 stays in the slot and 50 is paid out.
            if (SSData.CurrentCashGenerated < _staffCard.MaxCashGeneration * (MinimalPercentToCollect / 100.0f))
            {
                return;
            }
            PlayerProfile.Instance.ModifyCurrency(ECurrencyTypes.eSoftCurrency, SSData.CurrentCashGenerated, false, EGoldSources.eNone, ECashSources.eSectorProtection, ECashProductPurchasable.eNone, EGoldProductPurchasable.eNone);
            SSData.LastCollectDate = TimeManager.Instance.GetCurrentTime();
            // Records that this assignment has paid out; DeselectStaff uses this to send the staff
            // member to Resting instead of Inactive.
            SSData.FatigueStaff = true;
            SSData.CurrentCashGenerated = 0f;
            SSData.CashCapAnalyticsSent = false;
            CashGeneratedPercent = 0f;
            // Cancelling clears the stored id, so the trigger that follows schedules a new cap
            // notification timed from an empty slot.
            CancelPushNotification(PushNotificationIdentifier.ProtectionSlotMaxCash);
            TriggerPushNotification(PushNotificationIdentifier.ProtectionSlotMaxCash);
            SectorProtectionManager.Instance.StoreSectorAssignment(SSData);
            AnalyticsManager.Instance.SectorProtectionEvent(ParentSector.DistrictID, ParentSector.SectorID, _staffCard.RosterPointer);
            _uiHelper.UpdateUI();
        }

        /// <summary>
        /// Computes what the record would hold at currentTime without writing SSData, counting only
        /// whole cycles since LastCycleDate. For example, 9 minutes with 2-minute cycles gives 4
        /// cycles; at a rate of 30 starting from 100 that is 220, clamped to the cap. Returns 0,
        /// not the stored cash, when the sector can't generate.
        /// </summary>
        private float calculateCash(DateTime currentTime)
        {
            if (!CanGenerateCash())
            {
                return 0f;
            }
            TimeSpan timeSpan = currentTime - SSData.LastCycleDate;
            int iterations = Mathf.FloorToInt((float)timeSpan.TotalMinutes) / MinutesToCycle;
            float cashToAdd = _staffCard.CashGenerationRate * iterations;
            float cashGenerated = Mathf.Clamp(SSData.CurrentCashGenerated + cashToAdd, 0f, _staffCard.MaxCashGeneration);
            return cashGenerated;
        }

        /// <summary>
        /// When the roster item has a protectionEndTime, the cash is recomputed as of that time. It
        /// is then collected if it is over the threshold, and the record is removed. Staff still
        /// busy protecting become Resting if anything was collected during the assignment, and
        /// Inactive otherwise.
        /// </summary>
        public void DeselectStaff()
        {
            if (SSData != null && !String.IsNullOrEmpty(SSData.StaffUID))
            {
                RosterItem staffRosterId = _staffCard.RosterPointer;
                if (staffRosterId != null)
                {
                    if (staffRosterId.protectionEndTime.HasValue)
                    {
                        SSData.CurrentCashGenerated = calculateCash(staffRosterId.protectionEndTime.Value);
                    }
                    CollectCash();
                    SectorProtectionManager.Instance.RemoveSectorAssignment(SSData);
                    if (staffRosterId.State == EStaffStatus.Busy && staffRosterId.BusyLevel == EStaffBusyLevel.Protecting)
                    {
                        EStaffStatus newState = EStaffStatus.Resting;
                        if (!SSData.FatigueStaff)
                        {
                            newState = EStaffStatus.Inactive;
                        }
                        PlayerProfile.Instance.SetStaffState(_staffCard.UID, newState);
                    }
                    // Clears the end time so it doesn't carry over to the staff member's next
                    // assignment.
                    staffRosterId.protectionEndTime = null;
                }
                CancelPushNotification(PushNotificationIdentifier.ProtectionSlotMaxCash);
            }
            SSData = null;
            StaffTrayWindowHandler.Instance.SetStaffAsSelected(_staffCard, false);
            _staffCard = null;
            // Balances the +1 that AssignStaff added.
            PoliceStationManager.Instance.AddMissionProgressToCurrentDistrict(EMissionTypes.eProtection, -1f);
            PlayerProfile.Instance.OnStaffModified -= UpdateUI;
            ChangeState(ESectorState.eEmpty);
            StaffTrayWindowHandler.Instance.Refresh();
        }

        /// <summary>
        /// Rebuilds the assigned state from a stored record. Elapsed time is measured up to now,
        /// unless the roster item has a protectionEndTime; in that case currentTime equals
        /// LastCycleDate and no cycles are added. Whole cycles are credited in one step, and
        /// LastCycleDate moves forward only by those cycles, so a partial cycle carries over: 7
        /// minutes with 2-minute cycles adds 3 cycles and moves the date 6 minutes.
        /// </summary>
        public void ResumeFromData(SectorStaffData data)
        {
            SSData = data;
            _staffCard = PlayerProfile.Instance.GetStaff(SSData.StaffUID);
            RosterItem rosterId = _staffCard.RosterPointer;
            DateTime currentTime;
            if (rosterId == null || (rosterId != null && !rosterId.protectionEndTime.HasValue))
            {
                currentTime = TimeManager.Instance.GetCurrentTime();
            }
            else
            {
                currentTime = SSData.LastCycleDate;
            }
            if (SSData.CurrentCashGenerated < _staffCard.MaxCashGeneration)
            {
                // A slot that had been full restarts its cycle clock at the current time and is
                // credited with nothing for the time it was capped.
                if (_staffEmpty)
                {
                    _staffEmpty = false;
                    SSData.LastCycleDate = TimeManager.Instance.GetCurrentTime();
                    SectorProtectionManager.Instance.StoreSectorAssignment(SSData);
                }
                else if (CanGenerateCash())
                {
                    TimeSpan offset = currentTime - SSData.LastCycleDate;
                    int iterations = Mathf.FloorToInt((float)offset.TotalMinutes) / MinutesToCycle;
                    if (iterations > 0)
                    {
                        int cycles = iterations;
                        float cashToAdd = _staffCard.CashGenerationRate * cycles;
                        float cashGenerated = Mathf.Clamp(SSData.CurrentCashGenerated + cashToAdd, 0f, _staffCard.MaxCashGeneration);
                        SSData.CurrentCashGenerated = cashGenerated;
                        SSData.LastCycleDate = SSData.LastCycleDate.AddMinutes((double)iterations * MinutesToCycle);
                    }
                }
            }
            else
            {
                // At the cap, no cash is added and the clock isn't moved. The flag makes the next
                // update restart the clock once the cash falls below the cap again.
                _staffEmpty = true;
            }
            // For example, 250 out of a cap of 500 gives 0.5.
            CashGeneratedPercent = SSData.CurrentCashGenerated / _staffCard.MaxCashGeneration;
            SendCashCapAnalytics();
            // A full slot needs no reminder about reaching the cap, so any pending one is
            // cancelled.
            if (CashGeneratedPercent >= 1f || _staffEmpty)
            {
                CancelPushNotification(PushNotificationIdentifier.ProtectionSlotMaxCash);
            }
            SectorProtectionManager.Instance.StoreSectorAssignment(SSData);
            _uiHelper.ShowFigurine(_staffCard.FigurinePrefab);
            _uiHelper.UpdateStaffInfo(_staffCard, _staffCard.RosterPointer);
            _uiHelper.UpdateUI();
            ChangeState(ESectorState.eAssigned);
            // Removing the handler first avoids a duplicate subscription when a slot is resumed
            // more than once.
            PlayerProfile.Instance.OnStaffModified -= UpdateUI;
            PlayerProfile.Instance.OnStaffModified += UpdateUI;
        }

        /// <summary>
        /// Cash builds up only in a sector that is both Completed and upgraded.
        /// </summary>
        private bool CanGenerateCash()
        {
            return ParentSector.State == SectorPresenter.SectorState.Completed && ParentSector.HasBeenUpgraded();
        }

        /// <summary>
        /// Sends the cap event once per fill. CashCapAnalyticsSent stays true until CollectCash
        /// resets it, and because it lives on the stored record it also holds across
        /// ResumeFromData.
        /// </summary>
        private void SendCashCapAnalytics()
        {
            if (CashGeneratedPercent >= 1f && !SSData.CashCapAnalyticsSent)
            {
                SSData.CashCapAnalyticsSent = true;
                AnalyticsManager.Instance.SectorProtectionCashCapEvent(ParentSector.DistrictID, ParentSector.SectorID);
            }
        }

        /// <summary>
        /// A call with the current state is ignored, so a call that changes only showLock does not
        /// reach the UI.
        /// </summary>
        public void ChangeState(ESectorState newState, bool showLock = true)
        {
            if (newState == _currentState)
            {
                return;
            }
            _uiHelper.ChangeState(newState, showLock);
            _currentState = newState;
        }
        #endregion

        #region MonoBehaviour updates
        private void Update()
        {
            _internalUpdates[(int)_currentState]();
        }

        /// <summary>
        /// Unsubscribes so that PlayerProfile doesn't call UpdateUI on a destroyed slot.
        /// </summary>
        private void OnDestroy()
        {
            if (PlayerProfile.Instance != null)
            {
                PlayerProfile.Instance.OnStaffModified -= UpdateUI;
            }
        }

        private void DisabledUpdate()
        {
            return;
        }

        private void EmptyUpdate()
        {
            return;
        }

        /// <summary>
        /// Adds at most one cycle per frame and moves LastCycleDate forward by exactly one cycle. A
        /// backlog, such as the five days set by OnSectorCompleted, is therefore worked off over
        /// successive frames until the cap is reached.
        /// </summary>
        private void AssignedUpdate()
        {
            if (SSData.CurrentCashGenerated < _staffCard.MaxCashGeneration)
            {
                if (_staffEmpty)
                {
                    _staffEmpty = false;
                    SSData.LastCycleDate = TimeManager.Instance.GetCurrentTime();
                    // Reschedules the cap notification that was cancelled when the slot filled up.
                    TriggerPushNotification(PushNotificationIdentifier.ProtectionSlotMaxCash);
                    SectorProtectionManager.Instance.StoreSectorAssignment(SSData);
                }
                else if (CanGenerateCash())
                {
                    DateTime currentTime = TimeManager.Instance.GetCurrentTime();
                    if ((currentTime - SSData.LastCycleDate).TotalMinutes >= MinutesToCycle)
                    {
                        SSData.CurrentCashGenerated = Mathf.Clamp(SSData.CurrentCashGenerated + _staffCard.CashGenerationRate, 0f, _staffCard.MaxCashGeneration);
                        SSData.LastCycleDate = SSData.LastCycleDate.AddMinutes(MinutesToCycle);
                        SendCashCapAnalytics();
                        SectorProtectionManager.Instance.StoreSectorAssignment(SSData);
                        CashGeneratedPercent = SSData.CurrentCashGenerated / _staffCard.MaxCashGeneration;
                        _uiHelper.UpdateUI();
                        if (CashGeneratedPercent >= 1f)
                        {
                            CancelPushNotification(PushNotificationIdentifier.ProtectionSlotMaxCash);
                        }
                    }
                }
            }
            else
            {
                _staffEmpty = true;
                CancelPushNotification(PushNotificationIdentifier.ProtectionSlotMaxCash);
            }
        }
        #endregion

        /// <summary>
        /// Schedules a notification only when no id is stored. TemporalId is stored right away, so
        /// a second call before the callback arrives won't schedule again. The callback then swaps
        /// in the real id, or cancels the new notification if SSData has since been replaced or
        /// cleared.
        /// </summary>
        private void TriggerPushNotification(PushNotificationIdentifier pushNotifId)
        {
            if (SSData == null)
            {
                return;
            }
            switch (pushNotifId)
            {
                case PushNotificationIdentifier.ProtectionSlotMaxCash:
                    {
                        if (string.IsNullOrEmpty(SSData.SectorMaxCashPushNotificationId))
                        {
                            SSData.SectorMaxCashPushNotificationId = PushNotificationHandler.TemporalId;
                            // The seconds to the cap are the number of cycles needed times the
                            // cycle length in seconds. For example, a cap of 500 at 30 per cycle
                            // gives 17 cycles, which is 1020 seconds with one-minute cycles.
                            int secondsToMaxCash = Mathf.CeilToInt(_staffCard.MaxCashGeneration/_staffCard.CashGenerationRate) * MinutesToCycle * 60;
                            // Captured so the callback can tell, by reference, whether SSData is
                            // still the same record.
                            SectorStaffData data = SSData;
                            GameNotifications.Instance[pushNotifId].Push(secondsToMaxCash, (Dictionary<string, object> response) =>
                            {
                                string id = (string)response["id"];
                                if (SSData == data)
                                {
                                    SSData.SectorMaxCashPushNotificationId = id;
                                }
                                else
                                {
                                    PushNotificationHandler.CancelNotification(id, null, null);
                                }
                            });
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Cancels the stored notification and clears its id, which lets a later
        /// TriggerPushNotification schedule a new one.
        /// </summary>
        public void CancelPushNotification(PushNotificationIdentifier pushNotifId)
        {
            if (SSData == null)
            {
                return;
            }
            switch (pushNotifId)
            {
                case PushNotificationIdentifier.ProtectionSlotMaxCash:
                    if (!string.IsNullOrEmpty(SSData.SectorMaxCashPushNotificationId))
                    {
                        PushNotificationHandler.CancelNotification(SSData.SectorMaxCashPushNotificationId, null, null);
                        SSData.SectorMaxCashPushNotificationId = string.Empty;
                    }
                    break;
            }
        }
    }
}
