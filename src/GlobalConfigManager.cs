using System;
using System.Collections.Generic;
using UnityEngine;
using GameSparks.Core;
using System.Linq;

/// <summary>
/// Singleton store of tuning tables; every sub-config is created empty in onAwake and filled
/// elsewhere, so getters throw until their lists are set.
/// </summary>
public class GlobalConfigManager : Singleton<GlobalConfigManager>
{
    /// <summary>
    /// Cleared by Init while the property bundle is requested; nothing shown sets it back to true.
    /// </summary>
    [HideInInspector]
    public bool IsReady;

    //Configurations
    public class PlayerConfig
    {
        public List<double> ReputationPerRank { get; set; }
        /// <summary>
        /// Ranks past the end of the table reuse the last entry, so the final row acts as the cap
        /// for all higher ranks.
        /// </summary>
        public double GetReputationPerRank(int rank) { return GetListValue(ReputationPerRank, rank); }
        public List<int> SafetyPointsPerRank { get; set; }
        public int GetSafetyPointsPerRank(int rank) { return GetListValue(SafetyPointsPerRank, rank); }
        /// <summary>
        /// Highest valid index into ReputationPerRank; throws if the list was never set, and is -1
        /// for an empty list.
        /// </summary>
        public int MaxReputationRank { get { return ReputationPerRank.Count - 1; } }
        /// <summary>
        /// Only the Get method reads this list, so out-of-range ranks always reach the clamped last
        /// value.
        /// </summary>
        public List<int> CashPerRank { private get; set; }
        public int GetCashPerRank(int rank) { return GetListValue(CashPerRank, rank); }
        public List<int> GoldPerRank { private get; set; }
        public int GetGoldPerRank(int rank) { return GetListValue(GoldPerRank, rank); }
        public List<int> GachasPerRank { private get; set; }
        public int GetGachasPerRank(int rank) { return GetListValue(GachasPerRank, rank); }

        [Obsolete("This is replaced by Task.MinigamesForGachaPerRank")]
        public int GachaPointsNeeded { get; set; }
        public string GameVersion { get; set; }

        /// <summary>
        /// Counted in daily logins; 0 turns the popup off.
        /// </summary>
        public int RateUsPopupDelay { get; set; }   //no of daily logins needed to show rate us popup. If it is 0 then the popup is deactivated

        public List<string> StoreOrder { get; set; }   //order in which products should appear in the store by default

        /// <summary>
        /// InitialEnergy and MaxEnergy are stored as given; nothing here keeps the initial value
        /// under the max.
        /// </summary>
        public int InitialEnergy { get; set; }
        public int MaxEnergy { get; set; }

        /// <summary>
        /// The time in seconds (in integer value) to recover energy based on suceed/failed minigames
        /// </summary>
        public float TimeToRecoverEnergy { get; set; }

        /// <summary>
        /// The gold needed to recover a failed minigame energy
        /// </summary>
        public float CostToRecoverEnergy { get; set; }

        public bool LevelUpRechargeEnergy { get; set; }

        public int RankToPrestige { get; set; }

        public int MaxPrestige { get; set; }
    }

    public class StaffConfig
    {
        //this table determines the training time of the staff based on their level and their rarity
        //format is [lvl][rarity] where rarity is the value of the ERarity enum
        public List<List<int>> TrainingTime { private get; set; }      
        /// <summary>
        /// Level is 1-based, so level 1 reads row 0; levels are clamped into 1..MaxStaffLevel and
        /// rows past the table end reuse the last row. Rarity is not clamped and throws if it is
        /// beyond the row.
        /// </summary>
        public int GetTrainingTime(int lvl, StaffSystem.EStaffRarity rarity) { return GetMatrixValue(TrainingTime, Mathf.Clamp(lvl-1, 0, MaxStaffLevel-1), (int)rarity); }

        //this table determines the number of C. Brick needed to lvl up a staff based on the staff level and its rarity
        //format is [lvl][rarity] where rarity is the value of the ERarity enum
        //Example: if I have a staff of rarity 2 on lvl 1. DuplicatesToLvlUp[1][2] will show how many C.Brick I will need to lvl it up
        public List<List<int>> DuplicatesToLvlUp { private get; set; }
        /// <summary>
        /// Same clamping as GetTrainingTime: for example level 0 and level 1 both read row 0.
        /// </summary>
        public int GetDuplicatesToLvlUp(int lvl, StaffSystem.EStaffRarity rarity) { return GetMatrixValue(DuplicatesToLvlUp, Mathf.Clamp(lvl - 1, 0, MaxStaffLevel - 1), (int)rarity); }

        //this table determines the ammount of cash needed to lvl up a staff based on the staff level and its rarity
        //format is [lvl][rarity] where rarity is the value of the ERarity enum
        public List<List<int>> CashToLvlUp { private get; set; }
        public int GetCashToLvlUp(int lvl, StaffSystem.EStaffRarity rarity) { return GetMatrixValue(CashToLvlUp, Mathf.Clamp(lvl - 1, 0, MaxStaffLevel - 1), (int)rarity); }

        //this table determines the max energy of a staff based on the staff level and its rarity
        //format is [lvl][rarity] where rarity is the value of the ERarity enum
        public List<List<int>> MaxEnergyPerLvl { private get; set; }
        /// <summary>
        /// The argument is named rank but is treated as the 1-based staff level, just like the
        /// other getters.
        /// </summary>
        public int GetMaxEnergyPerLvl(int rank, StaffSystem.EStaffRarity rarity) { return GetMatrixValue(MaxEnergyPerLvl, Mathf.Clamp(rank - 1, 0, MaxStaffLevel - 1), (int)rarity); }

        //this table determines the safety points generated by a staff based on the staff level and its rarity
        //format is [lvl][rarity] where rarity is the value of the ERarity enum
        public List<List<int>> SafetyPointsPerLvl { private get; set; }
        public int GetSafetyPointsPerLvl(int lvl, StaffSystem.EStaffRarity rarity) { return GetMatrixValue(SafetyPointsPerLvl, Mathf.Clamp(lvl - 1, 0, MaxStaffLevel - 1), (int)rarity); }

        //this table determines the coin cost to rush the training of a staff
        //which is equivalent to the negative slope of the curve times a value (e)
        //format is [][point] where Point[0] is the Max Seconds to Completion to apply the cost and Point[1] is the price
        public double[][] TrainingRushCostTable { get; set; }
        /// <summary>
        /// Private, so it can only be filled through SetStaffRechargePriceTables.
        /// </summary>
        private double[][] EnergyRechargeTableCostTable { get; set; }

        //this table dermines the cash generation per second per Agent. It depends on his/her level and rarity.
        //format is [lvl][rarity] where rarity is the value of the ERarity enum
        public List<List<double>> ProtectCashGenerated { private get; set; }
        /// <summary>
        /// Generic form of the same lookup, so double tables take the same level clamping.
        /// </summary>
        public double GetProtectCashGenerated(int lvl, StaffSystem.EStaffRarity rarity) { return GetMatrixValue<double>(ProtectCashGenerated, Mathf.Clamp(lvl - 1, 0, MaxStaffLevel - 1), (int)rarity); }


        //this table dermines the MaxCash that you will receive for Protecting. It depends on his/her level and rarity.
        //format is [lvl][rarity] where rarity is the value of the ERarity enum
        public List<List<double>> ProtectMaxCash { private get; set; }
        public double GetProtectMaxCash(int lvl, StaffSystem.EStaffRarity rarity) { return GetMatrixValue<double>(ProtectMaxCash, Mathf.Clamp(lvl - 1, 0, MaxStaffLevel - 1), (int)rarity); }

        //Dermines the Energy consumed by an Staff every 1 second of Protecting
        public double ProtectEnergyConsumed { get; set; }

        //Dermines the seconds to recover 1 Energy on an Staff Agent when they are done Protecting
        public double SecondsToRecoverEnergy { get; set; }

        //number of free hints you will receive when an staff lvls up.
        [Obsolete]
        public int HintsGranted { get; set; }

        /// <summary>
        /// A rarity missing from the dictionary throws on lookup.
        /// </summary>
        public Dictionary<StaffSystem.EStaffRarity, int> HintsPerRarity { get; set; }

        //Multiplier of generated score during protect assignments
        public double ScoreMultiplier { get; set; }

        //Reputation granted to the player when an agent finishes protecting
        public double ReputationMultiplier { get; set; }

        //Max staff level
        public int MaxStaffLevel { get; set; }

        /// <summary>
        /// Method setters for the rush tables; the training one replaces the public property
        /// outright.
        /// </summary>
        public void SetTrainingRushPriceTables(double[][] table) { TrainingRushCostTable = table; }
        public void SetStaffRechargePriceTables(double[][] table) { EnergyRechargeTableCostTable = table; }

        /// <summary>
        /// Prices a recharge on the same piecewise curve used for training rush, with energyLeft as
        /// x.
        /// </summary>
        public int GoldNeededToRechargeEnergy(double energyLeft) { return Singleton<GlobalConfigManager>.Instance.GoldNeededFormula(EnergyRechargeTableCostTable, energyLeft); }

        /// <summary>
        /// Cooldown time in seconds for an staff to become available for another Protect assignment. It depends on the staff level
        /// </summary>
        public List<int> CooldownTimePerLevel { get; set; }
        /// <summary>
        /// Unlike the other getters this indexes from 0, with no -1, and clamps to MaxStaffLevel-1,
        /// so the list needs at least MaxStaffLevel entries.
        /// </summary>
        public int GetFatigueCooldown(int level) { return CooldownTimePerLevel[Mathf.Clamp(level, 0, MaxStaffLevel - 1)]; }
    }

    /// <summary>
    /// Each list is indexed by safety rank; none of them has a bounds-checked getter here.
    /// </summary>
    public class AssignmentsConfig
    {
        //this table determines the safety points granted when completing an Assignment based on the safety rank level
        public List<int> SafetyPointsPerSafetyRank { get; set; }
        //this table determines the cash granted when completing an Assignment based on the safety rank level
        public List<int> CashRewardedPerSafetyRank { get; set; }
        //this table determines the energy required to attemp an Assignment based on the safety rank level
        public List<int> EnergyNeededPerSafetyRank { get; set; }
        //this table determines the staff needed to attemp an Assignment based on the safety rank level
        public List<int> StaffNeededPerSafetyRank { get; set; }
        //the fixed amount of time in seconds of how long an assignment is available in the map
        public List<double> WaitingTimePerSafetyRank { get; set; }
        //this table determines the max time of expiration for an Assignment to be generated. It depends on the Safety Rank
        public List<int> ExpirationTimePerSafetyRank { get; set; }

        public int GenerationInterval { get; set; }
    }

    public class ConsultantsConfig
    {
        //this table determines the number of easy tasks to master when attacking the target
        //this table indexes v are the number of tasks to complete on every tier of targets
        public List<int> TasksPerSafetyRank { get; set; }
        //this table determines the safety points granted when completing a task based on the safety rank level
        public List<int> SafetyPointsPerSafetyRank { get; set; }
        //this table determines the cash granted when completing a task based on the safety rank level
        public List<int> CashRewardedPerSafetyRank { get; set; }
        public int GenerationInterval { get; set; }
    }

    /// <summary>
    /// Tables are indexed by rank; MinigamesForGacha is the only one read through the clamped
    /// GetListValue.
    /// </summary>
    public class TasksConfig
    {
        //this table determines the energy required to attemp a task based on the safety rank level
        public List<int> EnergyNeededPerRank { get; set; }
        //this table determines the reputation granted when completing a consulting task based on the player rank level
        public List<int> ReputationPerRank { get; set; }
        //this table determines the staff needed to attemp a Task based on the safety rank level
        public List<int> StaffPerRank { get; set; }
        //the fixed amount of time in seconds to complete the task
        public List<int> TimeToCompletePerRank { get; set; }
        //this table determines the number of minigames needed to win to score a gacha based on the player rank level
        public List<int> MinigamesForGachaPerRank { private get; set; }
        /// <summary>
        /// Ranks past the table reuse the final entry.
        /// </summary>
        public int GetMinigamesForGacha(int rank) { return GetListValue(MinigamesForGachaPerRank, rank); }
        //the reputation gained and hints consumed will be modified by the score multiplied by this value
        public float RetryPenalizationMultiplier { get; set; }
        //dictionary containing the base hints that every task has
        public Dictionary<ETaskType, int> BaseHints { get; set; }
        //dictionary containing the base hints that every task has when its the first time. After ftue is complete, use BaseHints
        public Dictionary<ETaskType, int> FTUEHints { get; set; }
        //score given in the unused hints of a task so the player is punished for using hints
        public int ScorePerHint { get; set; }

        [Obsolete]
        public int GetEnergyNeededForTask { get { List<int> table = EnergyNeededPerRank; int id = Singleton<PlayerProfile>.Instance.GetCurrentDistrictData().SafetyRank; if (id >= table.Count) id = table.Count - 1; return table[id]; } }

        /// <summary>
        /// Uses the current district's safety rank; ranks above the table are capped to the last
        /// entry, while a negative rank throws.
        /// </summary>
        public int GetStaffAmountForTask { get { List<int> table = StaffPerRank; int id = Singleton<PlayerProfile>.Instance.GetCurrentDistrictData().SafetyRank; if (id >= table.Count) id = table.Count - 1; return table[id]; } }
    }

    public class MapConfig
    {
        //this tables indexes tell how many tasks should be on the map based on the duplicates of the targets that we have
        //indexes are based on safety rank
        public List<int> AssignmentsAmountPerSafetyRank { private get; set; }
        /// <summary>
        /// Indexed by safety rank; out-of-range ranks reuse the last entry.
        /// </summary>
        public int GetAssignmentsAmountPerSafetyRank(int rank) { return GetListValue(AssignmentsAmountPerSafetyRank, rank); }
        public List<int> ConsultingAmountPerSafetyRank { private get; set; }
        public int GetConsultingAmountPerSafetyRank(int rank) { return GetListValue(ConsultingAmountPerSafetyRank, rank); }
        public List<int> MinCasesPerSafetyRank { private get; set; }
        public int GetMinCasesPerSafetyRank(int rank) { return GetListValue(MinCasesPerSafetyRank, rank); }

        public double AssigmentSpawnProbability { get; set; }

        public List<int> PartnerCaseUnlockRank { private get; set; }
        /// <summary>
        /// Indexed by partner case index rather than by rank.
        /// </summary>
        public int GetPartnerCaseUnlockRank(int caseIndex) { return GetListValue(PartnerCaseUnlockRank, caseIndex); }
    }

    public class PartnerCaseConfig
    {
        public List<int> CashRewardPerSafetyRank { private get; set; }
        public int GetCashRewardPerSafetyRank(int rank) { return GetListValue(CashRewardPerSafetyRank, rank); }
        public double ScoreToReputationFactor { get; set; }
        public List<int> SafetyRankPerPartner { get; set; }
        public List<int> SafetyRankNeededForPartnerUnlock { get; set; }
    }

    public class MinigameConfig
    {
        /// <summary>
        /// Public field rather than a property, kept so serialized data that still has it keeps
        /// loading.
        /// </summary>
        public int DefaultMinigameEnergyCost; //deprecated, but kept in the code to ensure we don't break old data serialization
        public Dictionary<ETaskType, int> MinigameEnergyCost;

        /// <summary>
        /// Defaults apply only to values the loaded data does not overwrite.
        /// </summary>
        public MinigameConfig()
        {
            RevealMaxBrushSpeed = 50;
            RevealMaxAOE = 1;
            RevealMinAOE = 0.1f;
            ScanTimeToStart = 0.5;
            ScanSpeedToComplete = 0.3f;
            MatchTransitionTime = 1;
            TimeToScoreBaseScore = 1500;
            TimeToScoreMaxSeconds = 600;
            ScanLensThresholdDetectionRadius = 0.18f;
            ScanLensSmoothAdjustTime = 0.15f;
            // Starts empty, so GetActionScore throws for any task type until the table is filled.
            ActionScoreTable = new Dictionary<ETaskType, List<int>>();
        }

        public double RevealMaxBrushSpeed { get; set; }
        public double RevealMaxAOE { get; set; }             //number depending on screen-size; how wide is the spray
        public double RevealMinAOE { get; set; }
        public double ScanTimeToStart { get; set; }
        public double ScanSpeedToComplete { get; set; }      // [0,1]precentage of the screen, the lens has to travel to complete the minigame
        public double MatchTransitionTime { get; set; }      //time in seconds to show unscanned match3 cards
        public double TimeToScoreBaseScore { get; set; }      //score awarded when the minigame is completed in TimeToScoreMaxSeconds
        public double TimeToScoreMaxSeconds { get; set; }    //max time considered to give timeToScore

        public Dictionary<ETaskType, List<int>> ActionScoreTable { private get; set; }
        public Dictionary<ETaskType, List<int>> FreeHintTimeTable { get; set; }     //the per-minigame time each minigame gives a free hint per per part of the table
        public Dictionary<ETaskType, List<int>> HelperActivationTimeTable { get; set; }    //the per-minigame time to activate a helper
        /// <summary>
        /// Indexed by the player's ReputationLevel and clamped to the table on both sides; an
        /// unknown minigame type throws.
        /// </summary>
        public int GetActionScore(ETaskType minigame)
        {
            List<int> table = ActionScoreTable[minigame];
            int id = Mathf.Clamp(Singleton<PlayerProfile>.Instance.ReputationLevel, 0, table.Count - 1);
            return table[id];
        }

        public double ScanLensThresholdDetectionRadius { get; set; }
        public double ScanLensSmoothAdjustTime { get; set; }

    }

    public class PoliceStationConfig
    {
        public List<int> SafetyRankNeededPerLvl { private get; set; }
        public int GetSafetyRankNeededPerLvl(int lvl) { return GetListValue(SafetyRankNeededPerLvl, lvl); }
        public List<int> SectorsCompletedNeededPerLvl { private get; set; }
        public int GetSectorsCompletedNeededPerLvl (int lvl) { return GetListValue(SectorsCompletedNeededPerLvl, lvl); }
        public List<double> TimeNeededPerLvl { private get; set; }
        public double GetTimeNeededPerLvl (int lvl) { return GetListValue(TimeNeededPerLvl, lvl); }
        public List<int> CashNeededPerLvl { private get; set; }
        public int GetCashNeededPerLvl (int lvl) { return GetListValue(CashNeededPerLvl, lvl); }
        public List<int> MaxSectorsProtectedPerLvl { private get; set; }
        public int GetMaxSectorsProtectedPerLvl (int lvl) { return GetListValue(MaxSectorsProtectedPerLvl, lvl); }

        /// <summary>
        /// Highest level index, taken from the sectors table, so the other per-level tables are
        /// expected to be as long.
        /// </summary>
        public int MaxStationLvl { get { return SectorsCompletedNeededPerLvl.Count - 1; } }
    }

    public class MissionsConfig
    {
        /// <summary>
        /// TargetAmountRange is an int array and nothing here checks its length.
        /// </summary>
        public class MissionDef
        {
            public string MissionType;
            public int[] TargetAmountRange;
            public PrizeDef[] Prizes;
        }
        public class PrizeDef
        {
            public string PrizeType;
            public int Amount;
        }


        public List<MissionDef> FTUEMissions { get; set; }

        public Dictionary<string, int[]> TargetAmounts { get; set; }

        public Dictionary<string, int> Prizes { get; set; }
    }

    public class ArchiveConfig
    {       
        public int ScorePerAction { get; set; }
        //formula for reputation gained
        public double ScoreToReputationFactor { get; set; }
        public int BaseHints { get; set; }

        //number of actions for the various targets
        public Dictionary<string, int> TargetsTable { get; set; }

        //energy needed for hacking attempt based on SafetyRank
        public List<int> EnergyNeededPerRank { get; set; }

        //amount of staff needed to perform a hacking attempt based on SafetyRank
        public List<int> StaffPerRank { get; set; }

        /// <summary>
        /// Indexed by the current district safety rank and capped to the last entry.
        /// </summary>
        public int GetEnergyNeededForArchive { get { List<int> table = EnergyNeededPerRank; int id = Singleton<PlayerProfile>.Instance.GetCurrentDistrictData().SafetyRank; if (id >= table.Count) id = table.Count - 1; return table[id]; } }

        public int GetStaffAmountForArchive { get { List<int> table = StaffPerRank; int id = Singleton<PlayerProfile>.Instance.GetCurrentDistrictData().SafetyRank; if (id >= table.Count) id = table.Count - 1; return table[id]; } }
    }

    public class StoreConfig
    {
        //prices of the IAPs
        public Dictionary<string, double> IAPPricesTable { get; set; }

        //contents of the starterpack
        public Dictionary<string, int> StarterPackInfo { get; set; }
    }

    public class AdsConfig
    {
        /// <summary>
        /// Field defaults; keep them unless the loaded config overwrites them.
        /// </summary>
        public int maxAdsToSee = 4;
        public int timeToReceiveNewAds = 20;
    }

    public class AchievementsConfig
    {
        public List<AchievementDefinition> AchievementsList { get; set; }
        /// <summary>
        /// First() throws when no definition matches the id, so every id in use needs an entry.
        /// </summary>
        public AchievementDefinition GetAchievDef(EAchievements id)
        {
            return (from x in AchievementsList where x.AchievID == id select x).First();
        }
    }

    public class PushNotificationsConfig
    {
        public List<PushNotifications.PushFrequencyConfiguration> PushNotificationsFrequencyList { get; set; }
        /// <summary>
        /// Matched by the identifier's enum name as a string; renaming an enum value breaks the
        /// lookup and First() then throws.
        /// </summary>
        public PushNotifications.PushFrequencyConfiguration GetPushNotificationsFrequencyConfig(PushNotifications.PushNotificationIdentifier id)
        {
            return (from x in PushNotificationsFrequencyList where x.Name == id.ToString() select x).First();
        }
    }

    public class DailyRewardsConfig
    {
        public float ServerTimeout;
        public int DaysForExpiration;
        public List<DailyRewardsSystem.DailyRewardItem> DailyRewardItems { get; set; }
    }

    public class DistrictsConfig
    {
        public List<SectorUpgradeConfigDefinition> SectorsConfigList { get; set; }

        /// <summary>
        /// Returns null when the sector id is not found; the district index is not checked.
        /// </summary>
        public SectorUpgradeConfigDefinition.SectorUpgradeConfiguration GetDistrictSectorDef(int DistrictIdx,string sectorFullID)
        {
            SectorUpgradeConfigDefinition.SectorUpgradeConfiguration ret = null;

            var conf = SectorsConfigList[DistrictIdx].UpgradeConfiguration;
            for (int i = 0; i < conf.Count; ++i)
            {
                if (conf[i].SectorFullID == sectorFullID)
                {
                    ret = conf[i];
                    break;
                }

            }
            return ret;
        }
    }

    public class HQRoomsConfig
    {
        public List<HeadquartersSystem.RoomUpgradeConfigDefinition> HQRoomsConfigList { get; set; }

        public List<HeadquartersSystem.RoomUpgradeUnlockConfigDefinition> HQUpgradeUnlockConfiguration = new List<HeadquartersSystem.RoomUpgradeUnlockConfigDefinition>();

        public Dictionary<string, List<HeadquartersSystem.RoomUpgradeUnlockConfigDefinition>> HQUpgradeUnlockByIdDatabase;

        /// <summary>
        /// Throws when the room id is missing from the list.
        /// </summary>
        public HeadquartersSystem.RoomUpgradeConfigDefinition GetHQRoomDef(string roomID)
        {
            return (from x in HQRoomsConfigList where x.RoomID == roomID select x).First();
        }

        /// <summary>
        /// Never returns null: a room with no entry gets a new empty list. Throws if the by-id
        /// database is unset.
        /// </summary>
        public List<HeadquartersSystem.RoomUpgradeUnlockConfigDefinition> GetHQRoomUpgradeUnlocksDef(string roomID)
        {
            List<HeadquartersSystem.RoomUpgradeUnlockConfigDefinition> retList = new List<HeadquartersSystem.RoomUpgradeUnlockConfigDefinition>();

            if (HQUpgradeUnlockByIdDatabase.TryGetValue(roomID, out retList))
                return retList;
            return new List<HeadquartersSystem.RoomUpgradeUnlockConfigDefinition>();
        }
    }

    #region Player variables exposure
    public PlayerConfig Player { get; private set; }
    public StaffConfig Staff { get; private set;  }
    public AssignmentsConfig Assignment { get; private set; }
    public ConsultantsConfig Consultant { get; private set; }
    public TasksConfig Task { get; private set;  }
    public MapConfig Map { get; private set; }
    public PartnerCaseConfig PartnerCase { get; private set; }
    public MinigameConfig Minigame { get; private set;  }
    public PoliceStationConfig PoliceStation { get; private set; }
    public MissionsConfig Missions { get; private set; }
    public ArchiveConfig Archive { get; private set; }
    public StoreConfig Store { get; private set; }
    public AdsConfig Ads { get; private set; }
    public AchievementsConfig Achievements { get; private set; }
    public PushNotificationsConfig PushNotifications { get; private set; }
    public DailyRewardsConfig DailyRewards { get; private set; }
    public DistrictsConfig DistrictsConfiguration { get; private set; }
    public HQRoomsConfig HQRoomsConfiguration { get; private set; }
    #endregion

    #region PublicFunctions

    /// <summary>
    /// Time-left rush price read from the training rush table.
    /// </summary>
    public int GoldNeededToRush(double timeLeft)
    {
        return GoldNeededFormula(Staff.TrainingRushCostTable, timeLeft);
    }

    //This is an implementation of the family of formula y = k*(x-a) + c, where
    //x is the argument that "comparisonValue" is refering, y the result
    //k is the slope, a can be equivalent to the negative of the start of the slope (but in our scenario is the origin of time (x) so its just the start)
    //and c is an offset (0,y(t1))
    private int GoldNeededFormula(double[][] table, double comparisonValue)
    {
        double result = 0;
        int indexPoint = 0;

        // Times under the first breakpoint cost a flat 1 gold.
        if (comparisonValue < table[0][0])
            return 1;

        if (comparisonValue < table[1][0])
        {
            indexPoint = 0;
        }
        else if (comparisonValue < table[2][0])
        {
            indexPoint = 1;
        }
        else
        {
            // Also handles x at or past table[3][0]; the line is extrapolated rather than capped.
            indexPoint = 2;
        }

        double t1 = table[indexPoint][0];
        double y1 = table[indexPoint][1];
        double t2 = table[indexPoint + 1][0];
        double y2 = table[indexPoint + 1][1];

        double slopeFormula = (y2 - y1) / (t2 - t1);
        double part1 = slopeFormula * (comparisonValue - t1);

        result = part1 + y1;

        // The cast truncates toward zero, so fractional prices round down.
        return (int)result;
    }

    #endregion


    #region Singleton

    /// <summary>
    /// Only creates empty holders; tables stay null until the bundle data is applied.
    /// </summary>
    protected override void onAwake()
    {
        Player = new PlayerConfig();
        Staff = new StaffConfig();
        Assignment = new AssignmentsConfig();
        Consultant = new ConsultantsConfig();
        Task = new TasksConfig();
        Map = new MapConfig();
        PartnerCase = new PartnerCaseConfig();
        Minigame = new MinigameConfig();
        PoliceStation = new PoliceStationConfig();
        Missions = new MissionsConfig();
        Archive = new ArchiveConfig();
        Store = new StoreConfig();
        Ads = new AdsConfig();
        Achievements = new AchievementsConfig();
        DailyRewards = new DailyRewardsConfig();
        PushNotifications = new PushNotificationsConfig();
        DistrictsConfiguration = new DistrictsConfig();
        HQRoomsConfiguration = new HQRoomsConfig();
    }
    #endregion

    #region public methods
    /// <summary>
    /// Starts a reload: drops the ready flag, then asks GameSparks for the property bundle.
    /// </summary>
    public void Init()
    {
        IsReady = false;
        GameSparksManager.Instance.GetPropertyBundle();
    }
    #endregion


    #region AuxiliaryMethods

    /// <summary>
    /// An index past the end returns the last element, so tables can stop early. An empty list or a
    /// negative index throws.
    /// </summary>
    public static T GetListValue<T>(List<T> list, int index)
    {
        if (index >= list.Count)
        {
            return list[list.Count - 1];
        }
        return list[index];
    }

    /// <summary>
    /// Only the row is capped at the last row; depth must be within that row.
    /// </summary>
    public static T GetMatrixValue<T>(List<List<T>> matrix, int level, int depth)
    {
        return matrix[Mathf.Min(matrix.Count - 1, level)][depth];
    }
    #endregion

}
