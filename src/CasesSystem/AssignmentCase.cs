using CasesSystem;
using System.Collections.Generic;
using UnityEngine;
using TimeManagement;
using static StaffSystem.StaffMemberDatabase;
using System;

namespace CasesSystem
{
    /// <summary>
    /// An assignment case as read from the JSON config; reward and time values depend on the
    /// current district's safety rank.
    /// </summary>
    [Serializable]
    public class AssignmentCase : GameCase
    {
        public string TitleKey;
        public string DescriptionKey;
        public string RewardDescriptionKey;
        public AssignmentCaseTypes Type;

        // For the assingment case there will be a restriction at the beggining
        // these are the staff memebers that the case needs 
        // if the player doesn`t have those staffs it can't do this assigments
        public List<StaffRequirement> StaffRequirement;

        // Time limit is the necessary time for the assigment to be finish
        public double TimeLimit
        {
            // The rank indexes a config list; ranks past the end use the last entry, e.g. rank 7
            // with 5 entries uses index 4.
            get
            {
                // Waiting time per safety rank from the global config
                var actualWaitTime = GlobalConfigManager.Instance.Assignment.WaitingTimePerSafetyRank;

                // the rank of the actual district chosen on the cases board
                var districtSafetyRank = PlayerProfile.Instance.GetCurrentDistrictData().SafetyRank;

                // If the rank exceed the maximum number of values in the config then it keep using the last configured rank
                if (districtSafetyRank >= actualWaitTime.Count)
                    districtSafetyRank = actualWaitTime.Count - 1;

                // Value is in minutes, as StartTask multiplies it by 60.
                return actualWaitTime[districtSafetyRank];
            }
        }

        public int TimeToExpire
        {
            get
            {
                // Same clamp to the last configured rank as TimeLimit.
                var actualTimeToExpire = GlobalConfigManager.Instance.Assignment.ExpirationTimePerSafetyRank;
                var districtSafetyRank = PlayerProfile.Instance.GetCurrentDistrictData().SafetyRank;

                if (districtSafetyRank >= actualTimeToExpire.Count)
                    districtSafetyRank = actualTimeToExpire.Count - 1;

                return actualTimeToExpire[districtSafetyRank];
            }
        }

        // Amount of cash rewarded for this case, based on the district safety rank
        public int SoftCurrencyReward
        {
            get
            {
                // Soft Currency
                var softCurrency = GlobalConfigManager.Instance.Assignment.CashRewardedPerSafetyRank;
                var districtSafetyRank = PlayerProfile.Instance.GetCurrentDistrictData().SafetyRank;

                if (districtSafetyRank >= softCurrency.Count)
                    districtSafetyRank = softCurrency.Count - 1;

                return softCurrency[districtSafetyRank];
            }
        }

        // Required Amount of Energy laying on the player to do a minigame with this case
        public int EnergyRequirement
        {
            get
            {
                // Same energy cost for every assignment, independent of the safety rank.
                return GlobalConfigManager.Instance.Minigame.MinigameEnergyCost[ETaskType.eAssignment];
            }
        }

        public int SafetyPointsReward
        {
            get
            {
                var safetyRank = GlobalConfigManager.Instance.Assignment.SafetyPointsPerSafetyRank;
                var districtSafetyRank = PlayerProfile.Instance.GetCurrentDistrictData().SafetyRank;

                if (districtSafetyRank >= safetyRank.Count)
                    districtSafetyRank = safetyRank.Count - 1;

                return safetyRank[districtSafetyRank];
            }
        }
        
        /// <summary>
        /// Staff IDs for the running task, refilled from the TimeManager task on each display.
        /// </summary>
        public List<string> StaffAssigned = new List<string>();

        public AssignmentCase() : base()
        {
            CaseMapType = GameCase.CaseType.Assignment;
        }

        // This method will help to link the data exchanged in the case with
        // the task presented in the time manager
        public TimedTask GetAssigmentTask()
        {
            return TimeManager.Instance.GetTaskWithId(ID);
        }

        /// <summary>
        /// No task means not started; a stored task that is no longer running counts as finished
        /// until it is removed.
        /// </summary>
        public AssignmentCaseState GetAssigmentTaskState()
        {
            TimedTask assigmentData = GetAssigmentTask();
            if (assigmentData == null)
            {
                return AssignmentCaseState.NotStarted;
            }
            else if (assigmentData.IsRunning())
            {
                return AssignmentCaseState.InProgress;
            }
            else return AssignmentCaseState.Finished;
        }
    }
}
