/*
 * Holds the player's persistent profile: currencies, reputation, energy, staff roster, district
 * safety progress and the gacha wallet, plus in-memory leaderboard positions for the session.
 * onAwake creates the containers and subscribes OnPostLoad to the splash loader. After loading,
 * OnPostLoad drops null time tasks, rebuilds the staff card list, and then either sets up a first
 * run or migrates older saves and recomputes derived ranks. The public methods change one area of
 * state, persist only the touched field through SaveDataManager.PartialSave with its field name,
 * and then refresh the status bar, raise events, report analytics or queue popup scenes. Currency
 * changes are mirrored to the GameSparks backend as whole-number deltas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using AnalyticsSystem;
using ApplangaSDK.Unity;
using ArchiveSystem;
using CasesSystem;
using GameSparks.Core;
using HeadquartersSystem;
using NarrativesSystem;
using PushNotifications;
using SaveSystem;
using SectorProtectionSystem;
using SceneManagement;
using StaffSystem;
using TimeManagement;
using UnityEngine;

/// <summary>
/// One shared instance through Singleton; other managers reach it as PlayerProfile.Instance, and it
/// reaches them the same way, so several methods assume those singletons already exist.
/// </summary>
public class PlayerProfile : Singleton<PlayerProfile>
{
    /// <summary>
    /// Not saved locally; values come in through SetCurrencyFromBackend and ModifyCurrency. It is
    /// indexed by casting ECurrencyTypes to int, so the enum values must run from 0 up to the array
    /// length taken in onAwake.
    /// </summary>
    private float[] _currencies;

    [SaveData] private
    double _bigReputation    = -1;
    /// <summary>
    /// Decides in onAwake whether the dictionaries are created fresh, and in OnPostLoad whether
    /// first-run setup or version migration runs. It is set to false only after the first-run setup
    /// finishes.
    /// </summary>
    [SaveData] private
    bool   _firstRun         = true;
    /// <summary>
    /// The app version the save was last written with. When it differs from Application.version,
    /// the migrations run and this field is updated.
    /// </summary>
    [SaveData] private    string _currentGameVersion;
    [SaveData] private    string _playerName         = string.Empty;
    /// <summary>
    /// -1 means not given. The 0.12.0 migration turns raw ages into bracket indices.
    /// </summary>
    [SaveData] private    int    _playerGender       = -1;
    [SaveData] private    int    _playerAge          = -1;
    [SaveData] private    int    _reputation;
    [SaveData] private    int    _reputationLevel;
    /// <summary>
    /// Keyed by staff UID. Each RosterItem is a reference type, and StaffCollection cards point at
    /// these same objects through RosterPointer, so a change made through either one is persisted
    /// by saving StaffRoster.
    /// </summary>
    [SaveData] public     Dictionary<string, RosterItem> StaffRoster;

    [SaveData, HideInInspector] public GachaWallet Wallet;
    /// <summary>
    /// Keyed by district ID. Entries are created lazily by AddSafetyPoints and
    /// GetUpdatedDistrictData.
    /// </summary>
    [SaveData] private    Dictionary<string, DistrictData> _districtsInformation;

    [SaveData, SerializeField, HideInInspector] private PlayerData _playerData;

    /// <summary>
    /// Rebuilt from StaffRoster by LoadStaffFromDB and not saved. GetStaff searches it, so it must
    /// be loaded before any code looks up cards.
    /// </summary>
    [HideInInspector] public List<StaffMemberDatabase.StaffCard> StaffCollection = new List<StaffMemberDatabase.StaffCard>();

    /// <summary>
    /// Adds up only soft-currency gains whose truncated amount is at least 1. It is not saved, so
    /// it restarts each session.
    /// </summary>
    [HideInInspector] public float TotalSoftCEarned;

    // GDPR Popup, to be shown in the next
    [HideInInspector] public bool ShowGDPR;

    // Modifiers
    [HideInInspector] public MGModifiers Modifiers;

    /// <summary>
    /// Not marked for saving. Safety points from staff level-ups, GetCurrentDistrictData and the
    /// 1.3.0 mission rebuild all use it as a dictionary key, and a null key makes those lookups
    /// throw.
    /// </summary>
    [HideInInspector] public string LatestActiveDistrict = null;

    /// <summary> This is used for the getStaff popups </summary>
    [SaveData, HideInInspector] public int ForcedConsultantGenerated = 0;

    /// <summary> This is used to check the older version if the game was updated </summary>
    [HideInInspector] public string olderVersionID = null;

    /// <summary>
    /// Used as the localization key and fallback text for a staff member's status while training,
    /// in StaffLevelUp.
    /// </summary>
    public string LevelingStateMessageKey = "Staff_Status_Training"; 
    public string SectorProtectionMessageKey = "Staff_Status_Protect"; 
    public string TaskMessageKey = "Staff_Status_Task";

    public string PlayerName => _playerName;
    public int PlayerGender => _playerGender;
    public int PlayerAge => _playerAge;

    public event Action OnStaffModified;
    
    /// <summary>
    /// The getter copies the int _reputation into the double field the first time it sees the -1
    /// marker and saves that at once, so later reads skip the copy. The setter saves on every
    /// change.
    /// </summary>
    public double Reputation
    {
        get
        {
            if (_bigReputation == -1)
            {
                _bigReputation = _reputation;
                SaveDataManager.Instance.PartialSave(this, 
                    nameof(_bigReputation)
                );
            }

            return _bigReputation;
        }
        private set
        {
            _bigReputation = value;
            SaveDataManager.Instance.PartialSave(this, 
                nameof(_bigReputation)
            );
        }
    }
    public int ReputationLevel => _reputationLevel;

    /// <summary>
    /// On a first run there is no saved roster or district map, so both are created empty; on later
    /// runs they are left as they are. The currency array and modifiers are always rebuilt.
    /// OnPostLoad is deferred to the splash loader's post-load event so that the other managers and
    /// saved data are in place first.
    /// </summary>
    protected override void onAwake()
    {
        if (_firstRun)
        {
            StaffRoster = new Dictionary<string, RosterItem>();
            _districtsInformation = new Dictionary<string, DistrictData>();
        }

        _currencies = new float[Enum.GetNames(typeof(ECurrencyTypes)).Length];
        Modifiers = new MGModifiers();

        SplashSceneLoader.OnPostLoad += OnPostLoad;
    }

    /// <summary>
    /// Order matters here. CheckForDataErrors must run before LoadStaffFromDB, because the Busy
    /// branch in LoadStaffFromDB reads each registered task's AssignedStaffs and a null task would
    /// throw. LoadStaffFromDB must also run before the migrations, because the 1.4.0 step reads
    /// cards through GetStaff.
    /// </summary>
    private void OnPostLoad()
    {
        CheckForDataErrors();
        
        LoadStaffFromDB();
        // Uses the stored _reputationLevel, which is corrected against Reputation only further
        // down for returning players.
        UpdateTargetGachaPoints();
        #region Update Old save files
        if (_firstRun)
        {
            // First run: gives the starter card, stamps the current version and sets the starting
            // energy. No migration runs, because a fresh save already has the current layout.
            AddInitialCards();
            _currentGameVersion = Application.version;
            _playerData.CurrentEnergy = GlobalConfigManager.Instance.Player.InitialEnergy;
            _firstRun = false;
            SaveDataManager.Instance.PartialSave(this);
        }
        else
        {
            if (_currentGameVersion != Application.version)
            {
                // The old version is recorded before migrating because every migration check
                // compares against _currentGameVersion, and it is overwritten right after.
                olderVersionID = _currentGameVersion;
                MigrateSaveDataFromPreviousVersions();
                _currentGameVersion = Application.version;
                SaveDataManager.Instance.PartialSave(this, nameof(_currentGameVersion));
            }

            // RecoverEnergyByTime removes this handler itself, so whether it runs now or when the
            // time manager finishes initializing, it runs once for this load.
            TimeManager.OnInitialized += RecoverEnergyByTime;
            if (TimeManager.Instance.IsInitialized()) RecoverEnergyByTime();
        
            // The level is derived again from the reputation total with the inverse balance
            // function, so a stored level that disagrees with the total, for example after the
            // curve changed, is replaced.
            int serverRep = BalanceFunctionDefinitions.ReputationFunctionInverse(Reputation);

            if(serverRep != _reputationLevel)
            {
                _reputationLevel = serverRep;
                SaveDataManager.Instance.PartialSave(this, 
                    nameof(_reputationLevel)
                );
            }

            // Each district's safety rank is derived again from its safety points the same way; a
            // save is written for each district that changes.
            foreach (var districtData in _districtsInformation.Values)
            {
                int serverSafetyRank = BalanceFunctionDefinitions.SafetyRankFunctionInverse(districtData.SafetyPoints);
                if (serverSafetyRank != districtData.SafetyRank)
                {
                    districtData.SafetyRank = serverSafetyRank;
                    SaveDataManager.Instance.PartialSave(this, nameof(_districtsInformation));
                }
            }
        
            // after refactoring prestige system this would lead to a prestige tier without assigned prestige mg
            foreach (var districtData in _districtsInformation.Values)
            {
                // A district whose tier is above the configured maximum is lowered to that
                // maximum, and its rank and points restart from zero.
                if (districtData.SafetyTier > GlobalConfigManager.Instance.Player.MaxPrestige)
                {
                    districtData.SafetyTier = GlobalConfigManager.Instance.Player.MaxPrestige;
                    districtData.SafetyRank = 0;
                    districtData.SafetyPoints = 0;
                }
            }

            SaveDataManager.Instance.PartialSave(this, nameof(_districtsInformation));
        }
        #endregion
    }

    /// <summary>
    /// Keys are collected first and removed in a second loop, because removing entries from a
    /// Dictionary while enumerating it throws InvalidOperationException.
    /// </summary>
    private void CheckForDataErrors()
    {
        List<string> erroredTasks = new List<string>();
            
        foreach (var task in TimeManager.Instance.RegisteredTasks)
        {
            if (task.Value == null)
                erroredTasks.Add(task.Key);
        }
            
        foreach (var task in erroredTasks)
        {
            TimeManager.Instance.RegisteredTasks.Remove(task);
        }
    }

    /// <summary>Migrates save data coming from previous versions</summary>
    private void MigrateSaveDataFromPreviousVersions()
    {
        // Compare returns -1 when the saved version is older. Every block below is tested in turn,
        // so an old save passes through every later step in order; blocks using <= 0 also run when
        // the saved version equals the named one.
        if (GameVersionComparer.Compare(_currentGameVersion, "0.8.1") == -1)
        {
            Wallet.CommonGachaPoints = 0;
        }

        // From 0.9.1 to 0.10.0, the structure of the cases data changes, so we must clear the registered cases awaiting in the queue first number of the queue
        // from X number of minigames completed in the case to X
        if (GameVersionComparer.Compare(_currentGameVersion, "0.10.0") <= 0)
        {
            AssignmentCaseManager.Instance.FixConsultantRegisterOrderList();
        }
        if (GameVersionComparer.Compare(_currentGameVersion, "0.11.0") <= 0)
        {
            ShowGDPR = true;
        }
        if (GameVersionComparer.Compare(_currentGameVersion, "0.12.0") <= 0)
        {
            // Replaces raw ages with bracket indices: 0 to 24 gives 0, 25 to 45 gives 1, and over
            // 45 gives 2. An age never given (-1) stays unset.
            switch (_playerAge)
            {
                case var n when (n >= 0 && n <= 24):
                    _playerAge = 0;
                    break;
                case var n when (n > 24 && n <= 45):
                    _playerAge = 1;
                    break;
                case var n when (n > 45):
                    _playerAge = 2;
                    break;
                default:
                    break;
            }
        }
        if (GameVersionComparer.Compare(_currentGameVersion, "0.14.0") < 0)
        {
            // Players stopped between tutorial steps 19 and 22 go back to step 18, with those four
            // triggers reset and all current case assignments cleared so the case flow starts
            // over.
            if (FTUEManager.Instance.FtueStep > 18 && FTUEManager.Instance.FtueStep < 23)
            {
                string[] triggers = { "FTUE_policeStation", "FTUE_slotTutorial", "FTUE_firstPolistation", "FTUE_missionExplanation" };      
                FTUEManager.Instance.ResetTriggers(triggers);
                FTUEManager.Instance.FtueStep = 18;
                SaveDataManager.Instance.PartialSave(FTUEManager.Instance, "_ftueStep");
                AssignmentCaseManager.Instance.FirstRun = true;
                AssignmentCaseManager.Instance.CurrentAssignedCases.Clear();
                AssignmentCaseManager.Instance.CurrentConsultantCases.Clear();
                AssignmentCaseManager.Instance.CurrentSpecialConsultantCases.Clear();
            }
        }

        if (GameVersionComparer.Compare(_currentGameVersion, "1.3.0") < 0)
        {
            #region Force tutorial to PStation phase if before Staf hud phase
            // Steps 18 to 20 go back to 18. Case assignments are cleared, and the police station
            // missions for LatestActiveDistrict are regenerated from zero. The sector protection
            // reset flag is set for that manager to handle.
            if (FTUEManager.Instance.FtueStep >= 18 && FTUEManager.Instance.FtueStep < 21)
            {
                string[] triggers = { "FTUE_missionClaim", "FTUE_slotTutorial", "FTUE_MapQuickRefill", "FTUE_MapQuickRefill_Confirm", "FTUE_SelectStaffProtection",
                   "FTUE_firstProtection", "FTUE_openConsultantCase", "FTUE_ConsultingCase", "FTUE_ArchiveButton_00", "FTUE_ArchiveScreen_00", "FTUE_ArchiveScreen_01" };
                FTUEManager.Instance.ResetTriggers(triggers);
                FTUEManager.Instance.FtueStep = 18;
                SaveDataManager.Instance.PartialSave(FTUEManager.Instance, "_ftueStep");
                AssignmentCaseManager.Instance.FirstRun = true;
                AssignmentCaseManager.Instance.CurrentAssignedCases.Clear();
                AssignmentCaseManager.Instance.CurrentConsultantCases.Clear();
                AssignmentCaseManager.Instance.CurrentSpecialConsultantCases.Clear();

                SaveDataManager.Instance.PartialSave(AssignmentCaseManager.Instance);

                PoliceStationData policeStationData = PoliceStationManager.Instance.GetStationData(LatestActiveDistrict);
                PoliceStationManager.Instance.GeneratedMissions = 0;
                policeStationData.CurrentMissions.Clear();
                policeStationData.FillMissions();
                PoliceStationManager.Instance.SetStationData(LatestActiveDistrict, policeStationData);

                SectorProtectionManager.resetData = true;
            }
            #endregion

            #region Force tutorial to normal play if after eep 5
            // Step 21 or later is lifted to at least the step after the forced tutorial ends; a
            // player already past that point keeps their step, because of the Max.
            if (FTUEManager.Instance.FtueStep >= 21)
            {
                FTUEManager.Instance.FtueStep = Math.Max(Constants.FTUE_EndForcedStep + 1, FTUEManager.Instance.FtueStep);
                SaveDataManager.Instance.PartialSave(FTUEManager.Instance, "_ftueStep");
            }
            #endregion

            #region clean registered cases that are not created

            // Collects the IDs of every consultant and special consultant case that currently
            // exists; only these may stay in the register order lists.
            List<string> instancedCases = AssignmentCaseManager.Instance.CurrentConsultantCases.Select(x => x.Value.ID)
                .Concat(AssignmentCaseManager.Instance.CurrentSpecialConsultantCases.Select(x => x.Value.ID)).ToList();
                        
            Func<string, bool> assignedCases = (x) => instancedCases.Contains(x);
            // The keys are copied into a list first, because assigning a value for an existing key
            // while enumerating the dictionary's own Keys collection invalidates the enumerator.
            List<ECharactersList> npcCaseOrder = AssignmentCaseManager.Instance.ConsultantRegisterOrder.Keys.ToList();

            foreach (var key in npcCaseOrder)
            {
                List<string> order = AssignmentCaseManager.Instance.ConsultantRegisterOrder[key];
                AssignmentCaseManager.Instance.ConsultantRegisterOrder[key] = order.Where(assignedCases).ToList();
            }
            SaveDataManager.Instance.PartialSave(AssignmentCaseManager.Instance, "ConsultantRegisterOrder");
            #endregion

        }

        if(GameVersionComparer.Compare(_currentGameVersion, "1.4.0") < 0)
        {
            // This runs after the 1.3.0 block, so a player it just moved back to step 18 has their
            // case assignments cleared again and saved.
            if (FTUEManager.Instance.FtueStep == 18)
            {
                AssignmentCaseManager.Instance.FirstRun = true;
                AssignmentCaseManager.Instance.CurrentAssignedCases.Clear();
                AssignmentCaseManager.Instance.CurrentConsultantCases.Clear();
                AssignmentCaseManager.Instance.CurrentSpecialConsultantCases.Clear();

                SaveDataManager.Instance.PartialSave(AssignmentCaseManager.Instance);
            }

            #region sum 6 steps to everyone after police station (step >= 22)
            // Steps from 22 upward move forward by 6, for example 24 becomes 30. This runs before
            // the check below, so those players never reach the case 0 handling.
            if (FTUEManager.Instance.FtueStep >= 22)
            {
                FTUEManager.Instance.FtueStep += 6;
                SaveDataManager.Instance.PartialSave(FTUEManager.Instance, "_ftueStep");
            }
            #endregion

            #region Handle increments of FTUE within case 0

            // Sum the quest completed previosly by the player, so after the changes in the tutorial they are in the correct tutorial step
            if (FTUEManager.Instance.FtueStep <= 21)
            {
                // Step 21 moves forward by the number of completed nodes on case CC000. For
                // example, 3 completed nodes give 24, which then takes the <= 25 branch; 5 give 26
                // and take the else branch instead.
                if (FTUEManager.Instance.FtueStep == 21)
                {
                    int completedNodes = CaseBoardProgressionManager.Instance.AmountOfCompletedNodesOnCase("CC000");
                    FTUEManager.Instance.FtueStep += completedNodes;
                    SaveDataManager.Instance.PartialSave(FTUEManager.Instance, "_ftueStep");
                }
                
                if (FTUEManager.Instance.FtueStep <= 25)
                {
                    string[] triggers = { "FTUE_StaffDetail" };
                    FTUEManager.Instance.ResetTriggers(triggers);

                    // if the staff was already upgraded, make sure it keeps the duplicates needed for its current level
                    RosterItem rosterItem;
                    // Relies on LoadStaffFromDB having already run in OnPostLoad, because GetStaff
                    // reads StaffCollection.
                    StaffRoster.TryGetValue("STAFF_102", out rosterItem);
                    if (rosterItem != null && rosterItem.Level > 1)
                    {
                        StaffMemberDatabase.StaffCard staffCard = GetStaff(rosterItem.UID);
                        // Duplicates are raised to at least the amount the card's current level
                        // calls for and are never lowered; Math.Max keeps the larger count.
                        StaffRoster["STAFF_102"].Duplicates =
                            Math.Max(StaffRoster["STAFF_102"].Duplicates, staffCard.DuplicatesToLevel(rosterItem.Level));
                        SaveDataManager.Instance.PartialSave(this, nameof(StaffRoster));
                    }
                    // if the staff is already in upgrade at the level up step, just step the tutorial forward
                    else if (FTUEManager.Instance.FtueStep == 25 
                                && rosterItem != null && rosterItem.State == EStaffStatus.Leveling)
                    {
                        FTUEManager.Instance.StepFtue();
                    }
                }
                
                // In this case just step the tutorial forward
                else
                {
                    // Players on steps 22 to 25, reached only through the case 0 node count above,
                    // advance one tutorial step.
                    FTUEManager.Instance.StepFtue();
                }
            }
            #endregion
        }

        if (GameVersionComparer.Compare(_currentGameVersion, "1.5.0") < 0)
        {
            // This runs after the earlier blocks, so it sees the tutorial step they left behind. A
            // save older than 1.5.0 also runs the 1.6.0 step right after.
            DoDataMigrationToV150();
        }
        
        if (GameVersionComparer.Compare(_currentGameVersion, "1.6.0") < 0)
        {
            DoDataMigrationToV160();
        }
    }

    void DoDataMigrationToV150()
    {
        // Logic for cleaning the progress of players that have progressed too far in the current tutorial, since the tutorial was change from reload the whole case 0 after finishing it
        // to progress quest by quest through the new tutorial flow.
        #region Handle asignation of partner cases
        string rccArchiveID = "F00_00_";
        // Players at step 25 or later who lack this archive have it added through the
        // just-completed path.
        if (FTUEManager.Instance.FtueStep >= 25 && !ArchiveManager.Instance.UnlockedRCGArchives.Contains(rccArchiveID))
        {                        
            ArchiveManager.Instance.CheckAndAddToJustCompletedCases(rccArchiveID, true);
        }

        // Cumulative node counts that mark the end of each of the three tutorial partner cases,
        // with index 0 to 2 matching the three sub-cases completed below.
        int[] expectedCompleteNodesOnTutorialPartnerCases = new int[]
        {
            5, 9, 13
        };
        Regex partnerBoardPattern = new Regex(@"P00_SA_NB_(\d+)");
        string[] archiveHelper = new []
        {
            "P00_00_SA_NB_(index)",
            "P00_01_SA_NB_(index)",
            "P00_02_SA_NB_(index)"
        };
        // Returns the number of completed nodes found on the old partner board. The comparisons
        // below use it to decide how many sub-cases count as done.
        int realAmountOfCompletedNodes = CaseBoardProgressionManager.Instance.RemmapingPartner(partnerBoardPattern, archiveHelper, expectedCompleteNodesOnTutorialPartnerCases);

        // A fully completed old board completes all three sub-cases without granting any safety
        // points here.
        if (CaseBoardProgressionManager.Instance.isCaseCompleted("P00_SA_NB_"))
        {
            CaseBoardProgressionManager.Instance.CompleteCase("00_00_SA_NB");
            CaseBoardProgressionManager.Instance.CompleteCase("00_01_SA_NB");                
            CaseBoardProgressionManager.Instance.CompleteCase("00_02_SA_NB");                
        }
        else
        {
            // Handle if the player was two cases in the partners, or only one of both complete the cases
            if (realAmountOfCompletedNodes > expectedCompleteNodesOnTutorialPartnerCases[0])
            {
                CaseBoardProgressionManager.Instance.CompleteCase("00_00_SA_NB");
                PlayerProfile.Instance.GetCurrentDistrictData().AddSafetyPoints(GlobalConfigManager.Instance.PartnerCase.SafetyRankPerPartner[0], false);
            }
            if (realAmountOfCompletedNodes > expectedCompleteNodesOnTutorialPartnerCases[1])
            {
                CaseBoardProgressionManager.Instance.CompleteCase("00_01_SA_NB");                
                PlayerProfile.Instance.GetCurrentDistrictData().AddSafetyPoints(GlobalConfigManager.Instance.PartnerCase.SafetyRankPerPartner[1], false);
            }
        }
        // Each partner archive is unlocked from the final completion state, which includes the
        // sub-cases completed just above.
        if (CaseBoardProgressionManager.Instance.isCaseCompleted("00_00_SA_NB"))
        {
            ArchiveManager.Instance.UnlockedPartnerArchives.Add("00_SA_NB");
        }
        if (CaseBoardProgressionManager.Instance.isCaseCompleted("P01_SA_J5S_"))
        {
            ArchiveManager.Instance.UnlockedPartnerArchives.Add("01_SA_J5S");
        }
        if (CaseBoardProgressionManager.Instance.isCaseCompleted("P02_SA_GM_"))
        {
            ArchiveManager.Instance.UnlockedPartnerArchives.Add("02_SA_GM");
        }

        SaveDataManager.Instance.PartialSave(ArchiveManager.Instance, "UnlockedPartnerArchives");
        #endregion

        // Energy is set to full first; the early-tutorial reset below replaces it with the
        // starting energy.
        _playerData.CurrentEnergy = GlobalConfigManager.Instance.Player.MaxEnergy;
        // Players at step 28 or below restart the tutorial from step 0. Their staff are reset to
        // level 1 and idle, timed tasks and case assignments are cleared, triggers are reset and
        // the wallet is emptied. Each affected manager is saved.
        if (FTUEManager.Instance.FtueStep <= 28)
        {
            _playerData.CurrentEnergy =
                GlobalConfigManager.Instance.Player.InitialEnergy;
            FTUEManager.Instance.FtueStep = 0;
            TimeManager.Instance.GetTasks.Clear();
            foreach (var pair in StaffRoster)
            {
                pair.Value.Level = 1;
                pair.Value.UpgradeTask = null;
                pair.Value.State = EStaffStatus.Inactive;
                pair.Value.BusyLevel = EStaffBusyLevel.None;
            }
            AssignmentCaseManager.Instance.FirstRun = true;
            AssignmentCaseManager.Instance.CurrentAssignedCases.Clear();
            AssignmentCaseManager.Instance.CurrentConsultantCases.Clear();
            AssignmentCaseManager.Instance.CurrentSpecialConsultantCases.Clear();
            AssignmentCaseManager.Instance.ConsultantRegisterOrder.Clear();
            FTUEManager.Instance.ResetAllTriggers();
            Wallet.Reset();

            TimeManager.Instance.ForceSave();
            SaveDataManager.Instance.PartialSave(this, nameof(StaffRoster));
            SaveDataManager.Instance.PartialSave(FTUEManager.Instance, "_ftueStep");
            SaveDataManager.Instance.PartialSave(AssignmentCaseManager.Instance);
            SaveDataManager.Instance.PartialSave(this, "Wallet");
        }


        SaveDataManager.Instance.PartialSave(this, "_playerData");
    }
    
    void DoDataMigrationToV160()
    {
        // Runs for every save older than 1.6.0: all staff are released from training and tasks,
        // timed tasks are dropped, and sector protection is flagged for reset. Which of the two
        // branches below runs is then decided by the tutorial step.
        foreach (var pair in StaffRoster)
        {
            pair.Value.UpgradeTask = null;
            pair.Value.State = EStaffStatus.Inactive;
            pair.Value.BusyLevel = EStaffBusyLevel.None;
        }
        SectorProtectionManager.resetData = true;
        TimeManager.Instance.GetTasks.Clear();
        
        // Early-tutorial players, at step 28 or below, get a full restart. It is broader than the
        // 1.5.0 one: seen cases, the partner case index, board progress and all archive unlocks
        // are also wiped.
        if (FTUEManager.Instance.FtueStep <= 28)
        {
            _playerData.CurrentEnergy = GlobalConfigManager.Instance.Player.InitialEnergy;
            foreach (var pair in StaffRoster)
            {
                pair.Value.Level = 1;
            }
            
            FTUEManager.Instance.FtueStep = 0;
            AssignmentCaseManager.Instance.FirstRun = true;
            AssignmentCaseManager.Instance.CurrentAssignedCases.Clear();
            AssignmentCaseManager.Instance.CurrentConsultantCases.Clear();
            AssignmentCaseManager.Instance.CurrentSpecialConsultantCases.Clear();
            AssignmentCaseManager.Instance.ConsultantRegisterOrder.Clear();
            AssignmentCaseManager.Instance.SeenCases.Clear();
            AssignmentCaseManager.Instance.CurrentPartnerCaseIndex = 0;
            
            CaseBoardProgressionManager.Instance.ResetProgressForAllCases();
            
            ArchiveManager.Instance.JustCompletedCases.Clear();
            ArchiveManager.Instance.UnlockedRCGArchives.Clear();
            ArchiveManager.Instance.UnlockedPartnerArchives.Clear();
            FTUEManager.Instance.ResetAllTriggers();
            Wallet.Reset();

            SaveDataManager.Instance.PartialSave(FTUEManager.Instance, "_ftueStep");
            SaveDataManager.Instance.PartialSave(ArchiveManager.Instance);
            SaveDataManager.Instance.PartialSave(this, "Wallet");
        }
        else
        {
            // Players past the tutorial keep their progress, get full energy, and lose only the
            // progress of seen cases that are not completed.
            _playerData.CurrentEnergy = GlobalConfigManager.Instance.Player.MaxEnergy;
            HeadquartersManager.Instance.ForceInitialTotalCrimesSolved();
            List<string> invalidCases = new List<string>();
            // Invalid names are gathered in a first pass and removed in a second, because removing
            // from SeenCases while enumerating its Keys would throw.
            foreach (var caseName in AssignmentCaseManager.Instance.SeenCases.Keys)
            {
                if (!CaseBoardProgressionManager.Instance.isCaseCompleted(caseName))
                {
                    invalidCases.Add(caseName);
                }
            }
            
            foreach (var invalidCase in invalidCases)
            {
                AssignmentCaseManager.Instance.SeenCases.Remove(invalidCase);
                CaseBoardProgressionManager.Instance.ResetNodeProgressForCase(invalidCase);
            }
            
            AssignmentCaseManager.Instance.CurrentAssignedCases.Clear();
            AssignmentCaseManager.Instance.CurrentConsultantCases.Clear();
            AssignmentCaseManager.Instance.CurrentSpecialConsultantCases.Clear();
            AssignmentCaseManager.Instance.ConsultantRegisterOrder.Clear();

            CaseBoardProgressionManager.Instance.lastCompletedMinigame = string.Empty;

            // Every district's sector progress is reset for these players, while safety points and
            // ranks are left as they are.
            foreach (var districtData in _districtsInformation.Values)
            {
                districtData.ResetAllSectorProgress();
            }
            
            SaveDataManager.Instance.PartialSave(this, nameof(_districtsInformation));
            SaveDataManager.Instance.PartialSave(HeadquartersManager.Instance);
        }

        // These saves come after both branches, so staff, energy and case changes are persisted
        // whichever branch ran.
        TimeManager.Instance.ForceSave();
        SaveDataManager.Instance.PartialSave(AssignmentCaseManager.Instance);
        SaveDataManager.Instance.PartialSave(CaseBoardProgressionManager.Instance);
        SaveDataManager.Instance.PartialSave(this, "StaffRoster");
        SaveDataManager.Instance.PartialSave(this, "_playerData");
    }
    
    #region Currency

    /// <summary>
    /// The running total is kept as a float, but the backend is only told when the whole-number
    /// part changes. For example, 10.4 plus 0.3 gives 10.7: it stays 10, so nothing is sent. The
    /// amount sent is the change in the integer part: 10.4 plus 0.7 sends 1.
    /// </summary>
    public void ModifyCurrency(ECurrencyTypes type, float amount, bool skipBackend = false, EGoldSources gSource = EGoldSources.eNone, ECashSources cSource = ECashSources.eNone, ECashProductPurchasable cSpend = ECashProductPurchasable.eNone, EGoldProductPurchasable gSpend = EGoldProductPurchasable.eNone)
    {
        // Removing value: 10.4 plus -0.7 gives 9.7, so previous is 10, current is 9, and -1 goes
        // to the backend.
        int previous = (int)_currencies[(int)type];
        _currencies[(int)type] += amount;
        int current = (int)_currencies[(int)type];

        if (! skipBackend && previous != current)
            GameSparksManager.ModifyCurrency(type, current - previous);

        if(StatusBarManager.Instance != null)
        {
            StatusBarManager.Instance.UpdateUI();
        }

        // Any call, even one that sends nothing to the backend, flags the analytics global
        // parameters as changed.
        AnalyticsManager.Instance.GlobalParameterModified = true;

        switch (type)
        {
            case ECurrencyTypes.eSoftCurrency:
                // Soft currency analytics use the truncated amount, so a change of 0.5 either way
                // reports neither an earning nor a purchase and does not add to TotalSoftCEarned.
                if ((int) amount > 0)
                {
                    AnalyticsManager.Instance.CashEarntEvent(cSource, (int)amount);
                    TotalSoftCEarned += amount;
                }
                else if ((int) amount < 0)
                {
                    AnalyticsManager.Instance.CashProductPurchasedEvent(cSpend, (int)amount);
                }

                break;
            case ECurrencyTypes.eHardCurrency:
                // Hard currency compares the raw float, so any amount that is not positive,
                // including zero, reports a purchase with the truncated value.
                if (amount > 0)
                {
                    AnalyticsManager.Instance.GoldEarntEvent(gSource, (int)amount);
                }
                else
                {
                    AnalyticsManager.Instance.GoldProductPurchasedEvent(gSpend, (int)amount);
                }
                break;
        }
    }


    public void SetCurrencyFromBackend(ECurrencyTypes type, double amount)
    {
        // Overwrites the local value without sending anything to the backend or refreshing the UI;
        // the double is narrowed to float.
        this._currencies[(int)type] = (float)amount;
    }
    #endregion
    #region Accesors
    public float SoftC => _currencies[(int) ECurrencyTypes.eSoftCurrency];
    /// <summary>
    /// Hard currency is exposed as a truncated int, so 12.9 reads as 12.
    /// </summary>
    public int HardC => (int) _currencies[(int) ECurrencyTypes.eHardCurrency];

    #endregion
    #region Reputation Logic
    public void AddReputation(double amount, bool showLevelUpScreen)
    {
        // Goes through the property setter, so the new total is saved right away.
        Reputation += amount;
        // Only leaving the current level is checked against the next level's threshold, but the
        // new level comes from the inverse function, so a big gain can skip levels. Even then only
        // one level-up mission point and one rank-up event are recorded.
        if (Reputation.CompareTo(BalanceFunctionDefinitions.ReputationFunction(ReputationLevel + 1)) >= 0)
        {
            _reputationLevel = BalanceFunctionDefinitions.ReputationFunctionInverse(Reputation);
            
            PoliceStationManager.Instance.AddMissionProgressToCurrentDistrict(EMissionTypes.eLvlUp, 1, ETaskType.eNone);
            AnalyticsManager.Instance.GlobalParameterModified = true;
            AnalyticsManager.Instance.ReputationRankUpEvent(_reputationLevel);
            SaveDataManager.Instance.PartialSave(this, 
                nameof(_reputationLevel)
            );
            
            if (showLevelUpScreen)
            {
                // The level-up screen opens the gacha only when the new rank grants gachas in
                // config.
                int gachas = GlobalConfigManager.Instance.Player.GetGachasPerRank(ReputationLevel);
                    
                LevelUpSceneModel newLevelModel = new LevelUpSceneModel
                {
                    sceneIndex = SceneIndexEnum.ReputationLevelUp,
                    openGacha = gachas > 0,
                    OnClose = null
                };
                SceneTransitionManager.Instance.AddScene(SceneIndexEnum.ReputationLevelUp, newLevelModel);
            }
        }

        if(StatusBarManager.Instance != null)
        {
            StatusBarManager.Instance.UpdateUI();
        }
        
        // The double amount is narrowed to float for mission progress, which is recorded whether
        // or not a level was gained.
        float intAmount = (float) amount;
        PoliceStationManager.Instance.AddMissionProgressToCurrentDistrict(EMissionTypes.eReputation, intAmount, ETaskType.eNone);
    }
    
    public void IncreaseReputationRank()
    {
    }
    #endregion
    #region Lives Logic
    public event Action<int, int, int> OnPlayerEnergyUpdate;

    /// <summary>
    /// Both values come from the saved player data; recovery timing is handled there too.
    /// </summary>
    public int CurrentEnergy => _playerData.CurrentEnergy;
    public int MaxEnergy => _playerData.MaxEnergy;

    public void ModifyEnergy(int amount, bool forceSave = false, string reason = "")
    {
        // A zero change returns early, so no event fires and no notification or save happens.
        if (amount == 0) return;

        int previousEnergyAmount = _playerData.CurrentEnergy;

        _playerData.ModifyEnergy(amount);

        // Listeners receive the new energy, the maximum and the value before the change, in that
        // order.
        if (OnPlayerEnergyUpdate != null) OnPlayerEnergyUpdate(_playerData.CurrentEnergy, _playerData.MaxEnergy, previousEnergyAmount);

        // Spending, or a forced save, cancels any scheduled energy-full notification. Spending
        // then schedules a new one, because the time until full has changed. Gains without
        // forceSave are not saved here.
        if (amount < 0 || forceSave)
        {
            CancelPushNotification(PushNotificationIdentifier.EnergyBarFull);
            
            if(amount < 0)
            { 
                // The amount is negated so the energy mission counts energy spent as a positive
                // number.
                PoliceStationManager.Instance.AddMissionProgressToCurrentDistrict(EMissionTypes.eEnergy,-amount, ETaskType.eNone); 
                TriggerPushNotification(PushNotificationIdentifier.EnergyBarFull);
            }
        
            SaveDataManager.Instance.PartialSave(this, 
                nameof(_playerData)
            );
        }
    }

    public string TimeLeftToRecoverEnergy()
    {
        // Shows the localized full text when energy is at maximum; otherwise it shows the
        // formatted time left in the current recovery cycle.
        string result = Applanga.GetString("Common.Full", "Common.Full");

        if (CurrentEnergy < MaxEnergy)
        {
            result = TimeManager.GetHumanFormattedTimeSpan(_playerData.TimeLeftForOneCicle(), true);
        }


        return result;
    }

    public void RecoverEnergyByTime()
    {
        if (_playerData.CurrentEnergy < _playerData.MaxEnergy)
        {
            int recoveryCicles = _playerData.CiclesPassed();

            if (recoveryCicles > 0)
            {
                // Recovery is capped at the missing energy. For example, with a maximum of 10, a
                // current 7 and 5 cycles passed, Min(5, 3) gives 3.
                ModifyEnergy(Mathf.Min(recoveryCicles, _playerData.MaxEnergy - _playerData.CurrentEnergy), false, "Timed recover");
            }
        }
        // Unsubscribes after every call, so the handler added in OnPostLoad fires at most once.
        TimeManager.OnInitialized -= RecoverEnergyByTime;
    }

    /// <summary>
    /// When energy is short, the refill offer opens and the call returns false; the caller must not
    /// spend energy then.
    /// </summary>
    public bool CheckForEnergy(int amount)
    {
        if (CurrentEnergy < amount)
        {
            BuyRefillPopup();
            return false;
        }

        return true;
    }

    public void BuyRefillPopup()
    {
        // With nothing missing there is nothing to sell, so no popup opens.
        if(MaxEnergy - CurrentEnergy <= 0)
        {
            return;
        }

        // The price is the per-point cost times the missing energy, rounded up. For example, a
        // cost of 1.5 and 3 missing points gives 4.5, which becomes 5.
        int hcCost = Mathf.CeilToInt(GlobalConfigManager.Instance.Player.CostToRecoverEnergy * (MaxEnergy - CurrentEnergy));

        HardCurrencyConfirmationPopupModel newConfirmationModel = new HardCurrencyConfirmationPopupModel
        {
            sceneIndex = SceneIndexEnum.HardCurrencyConfirmPopUp,
            HardCurrencyAmount = hcCost,
            msgKey = Applanga.GetString("UI/GlobalEnergyRefillPopUp.desc", "UI/GlobalEnergyRefillPopUp.desc"),
            onConfirm = () =>
            {
                // The balance is checked again when the player confirms, because hard currency may
                // have changed while the popup was open.
                if (HardC >= hcCost)
                {
                    ModifyCurrency(ECurrencyTypes.eHardCurrency, -hcCost);
                    // The refill uses forceSave, because a positive energy change is otherwise not
                    // saved.
                    ModifyEnergy(MaxEnergy - CurrentEnergy, true, "Refill bought");
                    AnalyticsManager.Instance.GoldProductPurchasedEvent(EGoldProductPurchasable.ePlayerRecharge, hcCost);
                }
                else
                {
                    StoreSceneController.DisplayNotEnoughHCPopUp();
                }
            }
        };
        SceneTransitionManager.Instance.AddScene(SceneIndexEnum.HardCurrencyConfirmPopUp, newConfirmationModel);
    }

    private void TriggerPushNotification(PushNotificationIdentifier pushNotifId)
    {
        switch (pushNotifId)
        {
            case PushNotificationIdentifier.EnergyBarFull:

                // Schedules only when no ID is stored. TemporalId is stored at once so a second
                // call before the push service answers cannot schedule a duplicate; the callback
                // replaces it with the ID from the response.
                if (string.IsNullOrEmpty(_playerData.EnergyFullPushNotificationId))
                {
                    _playerData.EnergyFullPushNotificationId = PushNotificationHandler.TemporalId;

                    int timeToPutInSeconds = _playerData.TimeUntilEnergyIsFully();
                    GameNotifications.Instance[pushNotifId].Push(
                        timeToPutInSeconds,
                        (response) =>
                        {
                            _playerData.EnergyFullPushNotificationId = (string)response["id"];
                        });
                }

                break;
            default:
                break;
        }
    }

    public void CancelPushNotification(PushNotificationIdentifier pushNotifId)
    {
        switch (pushNotifId)
        {
            case PushNotificationIdentifier.EnergyBarFull:
                // Cancels only when an ID is stored, then clears it so TriggerPushNotification can
                // schedule again.
                if (!string.IsNullOrEmpty(_playerData.EnergyFullPushNotificationId))
                {
                    PushNotificationHandler.CancelNotification(_playerData.EnergyFullPushNotificationId);
                    _playerData.EnergyFullPushNotificationId = string.Empty;
                }
                break;
        }
    }
    #endregion
    #region StaffLogic
    private void LoadStaffFromDB() //fills up the staff collection so instead of having a bunch of IDs we have the staff in a list

    {
        // The card list is rebuilt from scratch, so calling this again after roster changes does
        // not leave duplicate cards.
        StaffCollection.Clear();
        foreach (var pair in StaffRoster)
        {
            if (pair.Value.SolvedCases == null)
            {
                // this is the first time this accessor is read, so no need to deal with SaveDataManager's stuff
                pair.Value.SolvedCases = new Dictionary<GameCase.StaffCaseType, int>();
            }
            // Each card is built from the database entry for the roster UID and linked to the live
            // roster item, so the checks below change saved roster data directly.
            StaffMemberDatabase.StaffCard cache = new StaffMemberDatabase.StaffCard(Singleton<StaffManager>.Instance.MainDataBase.DB[pair.Value.UID])
            {
                RosterPointer = pair.Value
            };
            
            // Validations for level and its state (of bugs and corrupt saves)
            {
                // Levels outside 1 to the configured maximum are brought back into that range.
                cache.RosterPointer.Level = UnityEngine.Mathf.Clamp(cache.RosterPointer.Level, 1, GlobalConfigManager.Instance.Staff.MaxStaffLevel);    
                
                switch (cache.RosterPointer.State)
                {
                    case EStaffStatus.Inactive:
                        break;
                    case EStaffStatus.Resting:
                        cache.RosterPointer.CheckFatigue();
                        break;
                    case EStaffStatus.Leveling:
                        // A card already at the maximum level cannot stay in training, so its
                        // training is cancelled and it is made idle.
                        if (cache.RosterPointer.Level >= GlobalConfigManager.Instance.Staff.MaxStaffLevel)
                        {
                            cache.RosterPointer.UpgradeTask = null;
                            cache.RosterPointer.State = EStaffStatus.Inactive;
                            cache.RosterPointer.BusyLevel = EStaffBusyLevel.None;
                        }

                        if (cache.RosterPointer.UpgradeTask != null)
                        {
                            var locStartTime = cache.RosterPointer.UpgradeTask.StartTime;
                            // The finish time is worked out again from the start time and the
                            // current minutes needed for this level, so a changed training time in
                            // config applies to training already running.
                            cache.RosterPointer.UpgradeTask.FinishTime = locStartTime + new TimeSpan(0, cache.UpgradeTimeRequirement(cache.RosterPointer.Level), 0);
                        }
                        break;
                    case EStaffStatus.Busy:
                        
                        // Staff protecting a sector keep their state here.
                        if (cache.RosterPointer.BusyLevel == EStaffBusyLevel.Protecting)
                        {
                            break;
                        }
                       
                        bool hasValidTask = false;
                        string caseToRemoveID = null;
                        if (cache.RosterPointer.BusyLevel == EStaffBusyLevel.Task)
                        {
                            // The first registered task that lists this staff member decides the
                            // outcome. Trailing digits are stripped from its key to get the case
                            // ID; for example, Case_B12 gives Case_B.
                            foreach (var task in TimeManager.Instance.RegisteredTasks)
                            {
                                if (task.Value.AssignedStaffs.Contains(cache.UID))
                                {
                                    string caseId = System.Text.RegularExpressions.Regex.Replace(task.Key, @"\d+$", string.Empty);
                                    if (CaseBoardProgressionManager.Instance.isCaseCompleted(caseId))
                                    {
                                        caseToRemoveID = task.Key;
                                    }
                                    else
                                    {
                                        hasValidTask = true;
                                    }
                                    break;
                                }
                            }
                        }
                        
                        // A task whose case is already completed is removed, and every staff
                        // member assigned to it is made idle. The removal happens after the loop
                        // above has exited with break, so the task dictionary is not changed while
                        // it is enumerated.
                        if (!string.IsNullOrEmpty(caseToRemoveID))
                        {
                            foreach (var staffId in TimeManager.Instance.RegisteredTasks[caseToRemoveID].AssignedStaffs)
                            {
                                SetStaffState(staffId, EStaffStatus.Inactive); 
                            }
                            TimeManager.Instance.RemoveTask(caseToRemoveID);
                        }

                        // Busy staff without a valid running task become idle. This covers busy
                        // levels other than Task and Protecting, and Task entries whose case was
                        // completed.
                        if (cache.RosterPointer.BusyLevel == EStaffBusyLevel.None || !hasValidTask)
                        {
                            cache.RosterPointer.State = EStaffStatus.Inactive;
                        }

                        break;
                }
            }
            StaffCollection.Add(cache);
        }
    }

    public void AddStaffToRoster(string staffID, int amount = 1, bool showRewardScreen = false) //this updates the roster file and loads the staff from database so the info that appears in the roster is updated at all times
    {
        RosterItem rosterItem;
        StaffRoster.TryGetValue(staffID, out rosterItem);

        StaffMemberDatabase.StaffCard staff = Singleton<StaffManager>.Instance.MainDataBase.DB[staffID];
        
        if (rosterItem == null)
        {
            // The first copy becomes the card itself, so a new entry keeps amount - 1 duplicates.
            // For example, granting 3 of a new staff member leaves 2 duplicates, while granting 3
            // of an owned one adds 3.
            RosterItem newItem = new RosterItem
            {
                UID = staffID,
                Level = 1,
                State = EStaffStatus.Inactive,
                Duplicates = amount-1,
                LastTimeUsed = TimeManager.Instance.GetCurrentTime()
            };

            StaffRoster[staffID] = newItem;
            // Only a new roster entry needs a new card in StaffCollection; for an owned one, the
            // existing card already points at the updated roster item.
            LoadStaffFromDB();
        }
        else
        {
            rosterItem.Duplicates += amount;
        }
        
        SaveDataManager.Instance.PartialSave(this, nameof(StaffRoster));

        if (showRewardScreen)
        {
            GetStaffWindowSceneModel getStaffPopUp = new GetStaffWindowSceneModel
            {
                sceneIndex = SceneIndexEnum.GetStaffScreen,
                staffID = staffID,
                staffAmount = amount,
                firstCard = (rosterItem == null)
            };
            SceneTransitionManager.Instance.AddScene(SceneIndexEnum.GetStaffScreen, getStaffPopUp);
        }
    }

    public void SetStaffState(string staffID, EStaffStatus newState, EStaffBusyLevel busyLevel = EStaffBusyLevel.None)
    {
        RosterItem rosterItem;
        StaffRoster.TryGetValue(staffID, out rosterItem);

        if (rosterItem != null)
        {
            // Leaving protection for idle records when protection ended.
            if(rosterItem.State == EStaffStatus.Busy && rosterItem.BusyLevel == EStaffBusyLevel.Protecting && newState == EStaffStatus.Inactive)
            {
                rosterItem.protectionEndTime = TimeManager.Instance.GetCurrentTime();
            }

            // Resting stamps LastTimeUsed, which starts the fatigue timer that CheckFatigue later
            // reads.
            if (newState == EStaffStatus.Resting)
            {
                rosterItem.LastTimeUsed = TimeManager.Instance.GetCurrentTime();
            }

            rosterItem.State = newState;
            // busyLevel defaults to None, so callers setting Busy must pass the busy level
            // explicitly.
            rosterItem.BusyLevel = busyLevel;
            // The status text becomes Inactive only for idle staff; other states keep the existing
            // text.
            rosterItem.StatusInfo = rosterItem.State == EStaffStatus.Inactive ? "Inactive" : rosterItem.StatusInfo;

            SaveDataManager.Instance.PartialSave(this, 
                nameof(StaffRoster)
            );
        }

       
    }

    public void StaffLevelUp(string staffID)
    {
        RosterItem rosterItem;
        StaffRoster.TryGetValue(staffID, out rosterItem);

        StaffMemberDatabase.StaffCard staff = Singleton<StaffManager>.Instance.MainDataBase.DB[staffID];

        int softCost = staff.UpgradeCostSoftCurrency(rosterItem.Level);
        int duplicateCost = staff.DuplicatesToLevel(rosterItem.Level);

        if (rosterItem != null)
        {
            // Training starts only for idle or resting staff who have enough duplicates and soft
            // currency. Duplicates and currency are spent now, but the level itself rises only
            // later in FinishLevelUp.
            if ((rosterItem.State == EStaffStatus.Inactive || rosterItem.State == EStaffStatus.Resting) && ( rosterItem.Duplicates >= duplicateCost && softCost <= SoftC))
            {
                if (rosterItem.UpgradeTask != null && rosterItem.UpgradeTask.IsRunning()) return;
                
                rosterItem.StatusInfo = Applanga.GetString(LevelingStateMessageKey, LevelingStateMessageKey);
                rosterItem.State = EStaffStatus.Leveling;
                rosterItem.Duplicates -= duplicateCost;
                rosterItem.UpgradeTask = new TimedTask
                {
                    StartTime = TimeManager.Instance.GetCurrentTime(),
                    FinishTime = TimeManager.Instance.GetCurrentTime() + new TimeSpan(0, staff.UpgradeTimeRequirement(rosterItem.Level), 0)
                };
                ModifyCurrency(ECurrencyTypes.eSoftCurrency, -softCost, cSpend: ECashProductPurchasable.eStaffUpgrade);

                SaveDataManager.Instance.PartialSave(this, 
                    nameof(StaffRoster)
                );
            }
        }
    }

    public void StaffLevelUpRush(StaffMemberDatabase.StaffCard staff, bool isFreeRush = false)
    {
        // The rush price depends on the seconds left in training.
        double leftTrainingSeconds = staff.RosterPointer.UpgradeTask.TimeLeft.TotalSeconds;

        int trainingCost = staff.TrainingRushCost(leftTrainingSeconds);

        if (trainingCost <= HardC || isFreeRush)
        {
            if (staff.RosterPointer.State == EStaffStatus.Leveling)
            {
                // The finish time is moved to now so that FinishLevelUp sees no time left and
                // completes the level. Hard currency is charged afterwards unless the rush is
                // free.
                staff.RosterPointer.UpgradeTask.FinishTime = TimeManager.Instance.GetCurrentTime();
                FinishLevelUp(staff.RosterPointer);
                if (!isFreeRush)
                {
                    ModifyCurrency(ECurrencyTypes.eHardCurrency, -trainingCost, gSpend: EGoldProductPurchasable.eRushStaffUpgrade);
                }
            }
        }
    }

    /// <summary>
    /// Ends levelup with benefits for the player
    /// </summary>
    /// <param name="rosterItem"></param>
    public void FinishLevelUp(RosterItem rosterItem)
    {
        // Completes only staff who are training and whose timer has run out. This guard lets both
        // a normal finish and a rush call it safely.
        if (rosterItem != null && rosterItem.State == EStaffStatus.Leveling && rosterItem.UpgradeTask.TimeLeft <= TimeSpan.Zero)
        {
            // Safety points are read for the level before LevelUp raises it, and they go to
            // LatestActiveDistrict.
            int safetyPointsPerLevel =
                GlobalConfigManager.Instance.Staff.GetSafetyPointsPerLvl(rosterItem.Level, rosterItem.Rarity);

            rosterItem.LevelUp();

            AddSafetyPoints(LatestActiveDistrict, safetyPointsPerLevel);
            AnalyticsManager.Instance.SafetyPointsEarntEvent(ESafetyPointsSources.eStaffUpgradeReward, safetyPointsPerLevel);

            AnalyticsManager.Instance.StaffUpgradedEvent(rosterItem);
            
            SaveDataManager.Instance.PartialSave(this, 
                nameof(StaffRoster)
            );

            OnStaffModified?.Invoke();
        }
    }

    /// <summary>Registers the resolution of a case for a collection of staff, not necessarily consultants (necessarily not)</summary>
    public void SolveCase(string[] staffIDs, GameCase.StaffCaseType caseType)
    {
        bool somethingChanged = false;
        // Staff IDs missing from the roster are skipped; a save happens only if at least one ID
        // matched.
        foreach (var staffId in staffIDs)
        {
            RosterItem rosterItem;
            StaffRoster.TryGetValue(staffId, out rosterItem);
            if (rosterItem != null)
            {
                rosterItem.SolveCase(caseType, 1);
                somethingChanged = true;
            }
        }

        if (somethingChanged)
        {
            SaveDataManager.Instance.PartialSave(this,
                nameof(StaffRoster)
            );
        }
    }

    public void RemoveAllStaffFatigueStatus()
    {
        // Changing item state inside this loop is fine, because only RosterItem fields change and
        // the dictionary itself does not. SetStaffState also saves for each staff member reset.
        foreach (var staffMember in StaffRoster.Values)
        {
            if (staffMember.State == EStaffStatus.Resting)
            {
                SetStaffState(staffMember.UID, EStaffStatus.Inactive);
            }
        }
        SaveDataManager.Instance.PartialSave(this,
            nameof(StaffRoster)
        );
    }
    
    /// <summary>Clears an specific fatigued staff</summary>
    /// <param name="staffID"></param>
    /// <param name="hardCurrencyCost"></param>
    public void RemoveStaffFatigue(string staffID, int hardCurrencyCost)
    {
        RosterItem rosterItem;
        StaffRoster.TryGetValue(staffID, out rosterItem);

        if (rosterItem != null)
        {
            // Charges the given hard currency cost, then makes the staff member idle, whatever
            // their state was.
            ModifyCurrency(ECurrencyTypes.eHardCurrency, -hardCurrencyCost, gSpend: EGoldProductPurchasable.eStaffRecharge);
            rosterItem.State = EStaffStatus.Inactive;
            rosterItem.BusyLevel = EStaffBusyLevel.None;
            
            SaveDataManager.Instance.PartialSave(this, 
                nameof(StaffRoster)
            );

            if(StatusBarManager.Instance != null)
            {
                StatusBarManager.Instance.UpdateUI();
            }
            OnStaffModified?.Invoke();
        }
    }
    
    public StaffMemberDatabase.StaffCard GetStaff(string staffID)
    {
        RosterItem rosterItem;
        StaffRoster.TryGetValue(staffID, out rosterItem);
        // An ID not in the roster returns null without searching. Otherwise the card list is
        // searched in order for a matching UID.
        if (rosterItem == null)
            return null;
        
        foreach (var staff in StaffCollection)
        {
            if (staff.UID == staffID)
                return staff;
        }
        return null;
    }
    
    public void AddDistrictRank(string districtID)
    {
    }

    public void AddSafetyPoints(string districtID, int amount, bool showRank = true)
    {
        // A district seen for the first time is created before the points are added, so callers
        // need not set it up first.
        if (_districtsInformation.ContainsKey(districtID))
        {
            _districtsInformation[districtID].AddSafetyPoints(amount, showRank);
        }
        else
        {
            DistrictData district = new DistrictData(districtID);
            district.AddSafetyPoints(amount, showRank);
            _districtsInformation.Add(districtID, district);
        }
        if(StatusBarManager.Instance != null)
        {
            StatusBarManager.Instance.UpdateUI();
        }

        SaveDataManager.Instance.PartialSave(this,
            nameof(_districtsInformation)
        );
    }

    /// <summary>Always ensures the data of a given district and returns it.</summary>
    public DistrictData GetUpdatedDistrictData(string districtID)
    {
        // Returns the stored district when there is one. Otherwise it creates an empty district,
        // stores it and saves the map at once, so every district lookup through here also
        // registers that district.
        if (_districtsInformation.ContainsKey(districtID))
        {
            return _districtsInformation[districtID];
        }
        DistrictData district = new DistrictData(districtID);
        _districtsInformation.Add(districtID, district);
        SaveDataManager.Instance.PartialSave(this,
            nameof(_districtsInformation)
        );
        return district;
    }
    
    public DistrictData GetCurrentDistrictData()
    {
        return GetUpdatedDistrictData(LatestActiveDistrict);
    }
    
    public DistrictData GetDistrictData(string id)
    {
        return GetUpdatedDistrictData(id);
    }

    public void UpdateSectorState(string targetDistrictID, string targetSectorID, SectorPresenter.SectorState newState)
    {
        // Goes through GetUpdatedDistrictData, so an unknown district is created before its sector
        // state is changed.
        DistrictData district = GetUpdatedDistrictData(targetDistrictID);
        district.ChangeSectorState(targetSectorID, newState);
        SaveDataManager.Instance.PartialSave(this, 
            nameof(_districtsInformation)
        );
    }

    public SectorPresenter.SectorState GetSectorState(string targetDistrictID, string targetSectorID)
    {
        DistrictData district = GetUpdatedDistrictData(targetDistrictID);
        return district.GetSectorState(targetSectorID);
    }

    #endregion
    #region Gacha Logic and Player saved data
    public event Action OnGachaWalletModified;

    /// <summary>
    /// Increments the pent up currency that will reward new gachas on overflow, 
    /// updates wallet & adds a gacha to it in case of overflow
    /// requests gacha rewards if any
    /// </summary>
    /// <param name="amount">amount to increment default type data</param>
    public void AddGachaPoints(int amount)
    {
        // The wallet target is set from the reputation level by UpdateTargetGachaPoints.
        int cycleAmount = Wallet.TargetGachaPoints;

        // Each call adds one point, and the total is capped at the target before dividing. So
        // extraGachaCount is either 0 or 1; for example, with a target of 5 and 4 points, the
        // total becomes 5, 5 / 5 gives 1 gacha, and 5 % 5 resets the points to 0.
        Wallet.CommonGachaPoints+=1;
        if(Wallet.CommonGachaPoints > cycleAmount)
        {
            Wallet.CommonGachaPoints = cycleAmount;
        }
        
        int extraGachaCount = Wallet.CommonGachaPoints / cycleAmount;

        Wallet.NewGachaAvailable = extraGachaCount > 0;

        Wallet.CommonGachaPoints = Wallet.CommonGachaPoints % cycleAmount;

        if (extraGachaCount > 0)
        {
            // The gacha is granted on the backend; if the grant fails, the error callback shows a
            // connection error popup with a single OK button.
            GameSparksManager.GrantGacha(GameSparksManager.s_commonGacha, extraGachaCount, null
            , () =>
            {
                var cantGrantGachasPopup = ScreenFadeController.Instance;
                string cantGrantGachasMessage = Applanga.GetString(Constants.KEY_E_Connection_GachaGrant, Constants.KEY_E_Connection_GachaGrant);
                Action errorMessageButtonCallback = null;
                string errorConfirmationMessage = Applanga.GetString(Constants.KEY_C_Ok, Constants.KEY_C_Ok);
                cantGrantGachasPopup.ShowErrorPopup(cantGrantGachasMessage, errorMessageButtonCallback, null, errorConfirmationMessage);
            });
        }

        TriggerWalletModified();

        SaveDataManager.Instance.PartialSave(this, nameof(Wallet));
    }

    public void TriggerWalletModified()
    {
        OnGachaWalletModified?.Invoke();
    }
    
    public void OpenGacha(string ID)
    {
        int temp = 0;
        // TryGetValue leaves temp at 0 for an unknown ID, so nothing is consumed.
        Wallet.GachasAvailable.TryGetValue(ID, out temp);
        if (temp > 0)
        {
            // The backend is asked to consume the gacha, and the local count is lowered right away
            // without waiting for a reply.
            GameSparksManager.ConsumeGacha(ID);
            Wallet.GachasAvailable[ID]--;
            Wallet.NewGachaAvailable = false;
            TriggerWalletModified();
            PoliceStationManager.Instance.AddMissionProgressToCurrentDistrict(EMissionTypes.eOpenGacha, 1, ETaskType.eNone);
            
            SaveDataManager.Instance.PartialSave(this, 
                nameof(Wallet)
            );
        }
    }

    public void UpdateGachaInventory(GSData goodsList)
    {
        foreach (var pair in goodsList.BaseData)
        {
            // Counts are overwritten with the backend values, and a missing number becomes 0; IDs
            // not listed by the backend keep their current count.
            Wallet.GachasAvailable[pair.Key] = goodsList.GetInt(pair.Key) ?? 0;
        }
        TriggerWalletModified();
    }

    public void UpdateTargetGachaPoints()
    {
        // The number of points per gacha depends on the current reputation level. It is set again
        // on every load from the stored level, not saved.
        Wallet.TargetGachaPoints = GlobalConfigManager.Instance.Task.GetMinigamesForGacha(ReputationLevel);
    }

    public void CheckPendingGachas(bool forced = false)
    {
        if (Wallet.GachasAvailableAmount() > 0)
        {
            GenericConfirmationPopupModel confirmationModelMG;
            string button1 = ApplangaSDK.Unity.Applanga.GetString("Common.Ok", "Common.Ok");

            // Forced mode shows a single OK button, and the gacha screen opens whenever the popup
            // closes. The normal mode offers OK and Close, and only OK opens the gacha screen.
            if (forced)
            {
                confirmationModelMG = new GenericConfirmationPopupModel
                {
                    msgKey = ApplangaSDK.Unity.Applanga.GetString("Common.GachaPopupPendingMessage", "Common.GachaPopupPendingMessage"),
                    closeButtonKey = button1,
                    onClose = () =>
                {
                    GachaWindowSceneModel gachaSceneModel = new GachaWindowSceneModel
                    {
                        sceneIndex = SceneIndexEnum.GachaScreen
                    };
                    SceneTransitionManager.Instance.AddScene(SceneIndexEnum.GachaScreen, gachaSceneModel);
                }
                };
            }
            else
            {
                string button2 = ApplangaSDK.Unity.Applanga.GetString("Common.Close", "Common.Close");
                confirmationModelMG = new GenericConfirmationPopupModel
                {
                    msgKey = ApplangaSDK.Unity.Applanga.GetString("Common.GachaPopupPendingMessage", "Common.GachaPopupPendingMessage"),
                    confirmButtonKey = button1,
                    closeButtonKey = button2,
                    onConfirm = () =>
                {
                    GachaWindowSceneModel gachaSceneModel = new GachaWindowSceneModel
                    {
                        sceneIndex = SceneIndexEnum.GachaScreen
                    };
                    SceneTransitionManager.Instance.AddScene(SceneIndexEnum.GachaScreen, gachaSceneModel);
                }
                };
            }

            SceneTransitionManager.Instance.AddScene(SceneIndexEnum.GenericConfirmationPopUp, confirmationModelMG);
        }
    }

    #endregion

    #region LeaderBoardPositions
    /// <summary>
    /// Held only in memory, so the first check each session finds no previous rank.
    /// </summary>
    Dictionary<string, int> LeaderboardPrevPositions = new Dictionary<string, int>();

    public void UpdateLeaderboardPosition(string leaderboard, int pos)
    {
        LeaderboardPrevPositions[leaderboard] = pos;
    }

    public int? GetPreviousLeaderboardRank(string leaderboard)
    {
        int pos;
        if(LeaderboardPrevPositions.TryGetValue(leaderboard, out pos))
        {
            return pos;
        }
        else
        {
            return null;
        }
    }

    public bool GotBetterLeadeboardRank(string leaderboard, int rank)
    {
        int? previousRank = GetPreviousLeaderboardRank(leaderboard);
        if(previousRank != null)
        {
            // Lower numbers are better ranks. With no previous rank recorded, any rank counts as
            // an improvement.
            return previousRank > rank;
        }
        else
        {
            return true;
        }
    }

    public int GetLeaderboardRankJump(string leaderboard, int rank, int bottomRank)
    {
        // The previous rank is capped at bottomRank, and a missing one counts as bottomRank. For
        // example, with a bottom rank of 100 and a new rank of 30, a previous rank of 50 gives 20,
        // while none or 150 gives 70.
        return Math.Min(GetPreviousLeaderboardRank(leaderboard) ?? bottomRank, bottomRank) - rank;
    }
    #endregion

    #region DEBUG
    public void UpdateDebugGeneratedRCG()
    {
        // Counts forced consultant generations and saves the new count right away.
        ForcedConsultantGenerated++;
        SaveDataManager.Instance.PartialSave(this,
            nameof(ForcedConsultantGenerated)
        );
    }

    [ContextMenu("Add test Cards")]
    public void AddInitialCards()
    {
        AddStaffToRoster("STAFF_100");
    }
    #endregion
    
    public void SetPlayerInfo(string name, int gender, int age)
    {
        _playerName = name;
        _playerGender = gender;
        _playerAge = age;
        // Saves the whole profile rather than a single field.
        SaveDataManager.Instance.PartialSave(this);
    }
}
