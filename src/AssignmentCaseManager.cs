/*
 * Holds the assignment-case catalogue and the player's active cases. On awake it fills
 * PossibleAssigmentCasesDB from every JSON text asset under Resources/AssignmentCases. Active
 * cases are kept per sub-sector ID in three saved dictionaries, one per case kind; RegisterCase
 * and UnregisterAssignedCase maintain them and AllCurrentAssignedCases merges them. Consultant and
 * special consultant cases are also queued per originator in ConsultantRegisterOrder. Each new or
 * promoted ID is appended to JustChangedConsultant. Selection helpers pick a random assignment the
 * player's staff can cover, the next uncompleted partner case, and the first special consultant
 * case whose requirements are all met.
 */
using System.Collections.Generic;
using System.Linq;
using CasesSystem;
using Newtonsoft.Json;
using NarrativesSystem;
using RandomCaseGeneration;
using SaveSystem;
using StaffSystem;
using TimeManagement;
using UnityEngine;
using static CasesSystem.SpecialConsultantCaseDatabase;
using static NarrativesSystem.NarrativesManager;
using static RandomCaseGeneration.RCGAttributesDatabase;

public class AssignmentCaseManager : Singleton<AssignmentCaseManager>
{
    public string FtueAssigment = string.Empty;

    public Dictionary<string, AssignmentCase> PossibleAssigmentCasesDB; // This cases are read from the json file

    [HideInInspector]
    [SaveData]
    public int GeneratedConsultantCases; // for statistics

    [Header("DataBases")]
    public AssigmentCaseTypeDatabase AssignmentCaseAssetsDatabase;
    public RCGAttributesDatabase AttributesDatabase;
    public RCGOriginatorDatabase OriginatorNarrativeDatabase;
    public RCGNamesDatabase NamesDatabase;
    public RCGNarrativesDatabase NarrativesDatabase;
    public RCGMinigameIconsDatabase MinigameIconsByTypeForMap;

    public List<PartnerCase> PossiblePartnerCases = new List<PartnerCase>();

    [HideInInspector]
    [SaveData]
    public int CurrentPartnerCaseIndex = -1; // -1 = means no partner case has been shown

    [SaveData]
    public Dictionary<string, GameCase> CurrentAssignedCases = new Dictionary<string, GameCase>(); // This cases contains the ID of the assignment case associated with it

    public Dictionary<string, GameCase> AllCurrentAssignedCases
    {
        get
        {
            // The result is a fresh copy, so adding to it leaves the saved dictionaries untouched.
            // Add throws ArgumentException if one sub-sector ID is in two of the dictionaries,
            // because RegisterCase checks duplicates only within a single dictionary.
            Dictionary<string, GameCase> combine = CurrentAssignedCases.ToDictionary(x => x.Key, x=>x.Value);

            foreach (KeyValuePair<string, ConsultantCase> c in CurrentConsultantCases)
            {
                combine.Add(c.Key, c.Value);
            }

            foreach (KeyValuePair<string, SpecialConsultantCase> c in CurrentSpecialConsultantCases)
            {
                combine.Add(c.Key, c.Value);
            }

            return combine;
        }
    }

    [SaveData]
    public Dictionary<string, ConsultantCase> CurrentConsultantCases = new Dictionary<string, ConsultantCase>();

    [SaveData]
    public Dictionary<string, SpecialConsultantCase> CurrentSpecialConsultantCases = new Dictionary<string, SpecialConsultantCase>();

    // Register of the order of appearence of the gen consultant cases so that we can override the current case
    // with the specific case, we are keeping the whole list so that we know the last consultant case that was available
    // for the case
    [SaveData]
    public Dictionary<ECharactersList, List<string>> ConsultantRegisterOrder = new Dictionary<ECharactersList, List<string>>();

    [SaveData]
    public List<string> JustChangedConsultant = new List<string>();

    // The data of cases that has been seen by it's ID
    [SaveData]
    public Dictionary<string, bool> SeenCases = new Dictionary<string, bool>(); // By ID

    [SaveData]
    [HideInInspector]
    public bool FirstRun = true;

    /// <summary>
    /// This must be set before UnregisterCurrentConsultantCase runs, otherwise GetID throws
    /// NullReferenceException.
    /// </summary>
    public IConsultantInfo CurrentConsultantInfo;

    protected override void onAwake()
    {
        LoadConfigurationFiles();
    }

    public void RemoveFirstRunFlag()
    {
        if (FirstRun)
        {
            FirstRun = false;
            SaveDataManager.Instance.PartialSave(Instance);
        }
    }

    public void RegisterCase(string subSectorID, GameCase caseAssigned)
    {
        // A sub-sector that already holds a case of the same kind returns before anything changes
        // or is saved. Case types not listed are ignored.
        switch (caseAssigned.CaseMapType)
        {
            case GameCase.CaseType.Partner:
            case GameCase.CaseType.Assignment:
                if (CurrentAssignedCases.ContainsKey(subSectorID)) return;
                CurrentAssignedCases.Add(subSectorID, caseAssigned);
                SaveDataManager.Instance.PartialSave(this, "CurrentAssignedCases");
                break;

            case GameCase.CaseType.Consultant:
                if (CurrentConsultantCases.ContainsKey(subSectorID)) return;
                ConsultantCase ccase = (ConsultantCase)caseAssigned;
                CurrentConsultantCases.Add(subSectorID, ccase);
                RegisterConsultantCase(ccase.GetOriginator(), caseAssigned);
                GeneratedConsultantCases++;

                SaveDataManager.Instance.PartialSave(this, nameof(CurrentConsultantCases));
                SaveDataManager.Instance.PartialSave(this, nameof(GeneratedConsultantCases));
                break;

            // Special cases are queued in the register order but do not count toward
            // GeneratedConsultantCases.
            case GameCase.CaseType.SpecialConsultant:
                if (CurrentSpecialConsultantCases.ContainsKey(subSectorID)) return;

                var scase = (SpecialConsultantCase)caseAssigned;
                RegisterConsultantCase(scase.GetOriginator(), caseAssigned);
                CurrentSpecialConsultantCases.Add(subSectorID, scase);

                SaveDataManager.Instance.PartialSave(this, nameof(CurrentSpecialConsultantCases));
                break;
        }
    }

    public void MarkCaseAsSeen(string caseID)
    {
        if (!SeenCases.ContainsKey(caseID)) SeenCases.Add(caseID, true);
        else SeenCases[caseID] = true;

        SaveDataManager.Instance.PartialSave(this, nameof(SeenCases));
    }

    public bool HasSeenCase(string caseID)
    {
        if (!SeenCases.ContainsKey(caseID)) return false;
        return SeenCases[caseID];
    }

    /// <summary>
    /// Remove on a missing key does nothing, so the sub-sector is cleared from every kind.
    /// ConsultantRegisterOrder is not updated here.
    /// </summary>
    public void UnregisterAssignedCase(string subSectorID)
    {
        CurrentAssignedCases.Remove(subSectorID);
        CurrentConsultantCases.Remove(subSectorID);
        CurrentSpecialConsultantCases.Remove(subSectorID);

        SaveDataManager.Instance.PartialSave(this);
    }

    void LoadConfigurationFiles()
    {
        // Load all *AssignmentCase.json files
        var allFiles = Resources.LoadAll("AssignmentCases");
        PossibleAssigmentCasesDB = new Dictionary<string, AssignmentCase>();
        foreach (var f in allFiles)
        {
            var asJson = f as TextAsset;
            AssignmentConfig theConfig = JsonConvert.DeserializeObject<AssignmentConfig>(asJson.text);

            var _casesconfigList = theConfig.PossibleAssigmentCases;

            foreach (var c in _casesconfigList)
            {
                // The first definition loaded for an ID wins, and later files with the same ID are
                // skipped.
                if (!PossibleAssigmentCasesDB.ContainsKey(c.ID))
                {
                    PossibleAssigmentCasesDB.Add(c.ID, c);
                }
            }
        }
    }

    /// <summary>
    /// The order is rebuilt only when it is empty while active consultant cases exist, special
    /// cases first. Each rebuilt ID is also appended to JustChangedConsultant.
    /// </summary>
    public void FixConsultantRegisterOrderList()
    {
        if (ConsultantRegisterOrder.Count == 0)
        {
            if (CurrentConsultantCases.Count > 0 || CurrentSpecialConsultantCases.Count > 0)
            {
                foreach (var c in CurrentSpecialConsultantCases.Values)
                {
                    RegisterConsultantCase(c.GetOriginator(), c);
                }

                foreach (var c in CurrentConsultantCases.Values)
                {
                    RegisterConsultantCase(c.GetOriginator(), c);
                }
            }
        }
    }

    private void RegisterConsultantCase(ECharactersList originator, GameCase c)
    {
        if (!ConsultantRegisterOrder.ContainsKey(originator))
        {
            ConsultantRegisterOrder.Add(originator, new List<string>());
        }
        ConsultantRegisterOrder[originator].Add(c.ID);
        JustChangedConsultant.Add(c.ID);

        SaveDataManager.Instance.PartialSave(this, nameof(JustChangedConsultant));
        SaveDataManager.Instance.PartialSave(this, nameof(ConsultantRegisterOrder));
    }

    /// <summary>
    /// The current ID is removed from every originator queue, and the new head of a queue that
    /// still has items is pushed. For example, [A, B, C] with A current becomes [B, C] and B is
    /// appended to JustChangedConsultant.
    /// </summary>
    public void UnregisterCurrentConsultantCase()
    {
        string currentCaseID = CurrentConsultantInfo.GetID();

        // Check if callon email is in this list
        foreach (List<string> order in ConsultantRegisterOrder.Values)
        {
            if (order.Contains(currentCaseID))
            {
                order.Remove(currentCaseID);

                // if there is still call ons left, show that one
                if (order.Count > 0) JustChangedConsultant.Add(order[0]);
            }
        }

        SaveDataManager.Instance.PartialSave(this, nameof(JustChangedConsultant));
        SaveDataManager.Instance.PartialSave(this, nameof(ConsultantRegisterOrder));
    }

    public PartnerCase GetCurrentPartnerCase()
    {
        // The index -1 falls back to the first entry. An empty list throws
        // ArgumentOutOfRangeException.
        if (CurrentPartnerCaseIndex < 0) return PossiblePartnerCases[0];
        else return PossiblePartnerCases[CurrentPartnerCaseIndex];
    }

    /// <summary>
    /// With a name, only the entry with that ID is considered; without one, the first uncompleted
    /// case in list order is taken. The chosen index is saved. The method returns null if no case
    /// qualifies.
    /// </summary>
    public PartnerCase GetNextPartnerCase(string partnerCaseName)
    {
        PartnerCase nextCase = null;
        for (int i = 0; i < PossiblePartnerCases.Count; i++)
        {
            var current = PossiblePartnerCases[i];
            if (!string.IsNullOrEmpty(partnerCaseName))
            {
                if (current.ID != partnerCaseName)
                {
                    continue;
                }
            }

            if (CaseBoardProgressionManager.Instance.isCaseCompleted(current.ID))
            {
                continue;
            }

            CurrentPartnerCaseIndex = i;
            SaveDataManager.Instance.PartialSave(AssignmentCaseManager.Instance, nameof(CurrentPartnerCaseIndex));
            return current;
        }
        return nextCase;
    }
    public AssignmentCase GetRandomAssignmentCase()
    {
        // Until the tutorial passes this step the fixed case ASSI_100 is returned, which throws
        // KeyNotFoundException if no loaded file defines it.
        if(FTUEManager.Instance.FtueStep <= Constants.FTUE_OpenTaskOnDistrict)
        {
            return PossibleAssigmentCasesDB["ASSI_100"];
        }
        
        // Collect all possible assignments whose staff requirements the player fulfils
        var possibleAssignmentCase = PossibleAssigmentCasesDB.Where(entry => playerAcomplishStaffRequirements(entry.Value.StaffRequirement)).Select(entry => entry.Value).ToList();

        // Verify if the assigment has been already registered
        if (CurrentAssignedCases != null && CurrentAssignedCases.Count > 0)
        {
            // list without the assignments already being done
            var uniqueChoice = possibleAssignmentCase.Where(entry =>
            {
 
                // A candidate is dropped when any active assigned or partner case has the same ID.
                return CurrentAssignedCases.All(x => x.Value.ID != entry.ID);
            }).ToList();

            if (uniqueChoice.Count > 0)
            {
                // Random.Range with int bounds excludes the maximum, so a count of 3 yields index
                // 0, 1 or 2.
                return uniqueChoice[UnityEngine.Random.Range(0, uniqueChoice.Count)];
            }
            else
            {
                // When cases are active but every eligible one is already taken, the method
                // returns null.
                return null;
            }
        }
        // Reached only when nothing is assigned; null when no case fits the player's staff.
        if (possibleAssignmentCase.Count == 0) return null;
        return possibleAssignmentCase[UnityEngine.Random.Range(0, possibleAssignmentCase.Count)];
    }

    // staffrequirement
    // player staff collection
    private bool playerAcomplishStaffRequirements(List<StaffRequirement> staffRequirements)
    {
        // Only types other than None are checked, and owning one staff of a type meets every
        // requirement of that type. Two Detective slots pass with a single detective, and an empty
        // list passes.
        foreach (var req in staffRequirements)
        {
            if (req.TypeRequirement != StaffSystem.EStaffType.None)
            {
                var playerStaffCollection = PlayerProfile.Instance.StaffCollection.Find(x => x.Type == req.TypeRequirement);
                if (playerStaffCollection == null)
                {
                    return false;
                }
            }
        }
        return true;
    }

    public AssignmentCase GetAssigmentData(string ID)
    {
        // This scans the values by ID rather than looking up the key, and returns null if the ID
        // is absent.
        return PossibleAssigmentCasesDB.Values.FirstOrDefault(x => x.ID == ID);
    }

    /// <summary>
    /// The database is walked in order and the first case that passes every gate is returned. The
    /// gates are: not already active, not completed, partner case done, reputation, station level,
    /// district safety rank, soft currency, prior special case done, and sector availability with
    /// its case count.
    /// </summary>
    public SpecialConsultantCase GetNextSpecialConsultantCase()
    {
        var consultantCases = SpecialConsultantCaseDatabase.SpecialConsultantCases;

        for (int i = 0; i < consultantCases.Length; i++)
        {
            var possibleConsultantCase = consultantCases[i];
            bool alreadyGotCase = CurrentSpecialConsultantCases.Any(x => x.Value.GetID() == possibleConsultantCase.GetID());
            if (alreadyGotCase)
            {
                continue;
            }

            bool alreadyCompleted = CaseBoardProgressionManager.Instance.isCaseCompleted(possibleConsultantCase.GetID());
            if (alreadyCompleted)
            {
                continue;
            }

            if (!string.IsNullOrEmpty(possibleConsultantCase.GetRequirements().PartnerCaseID))
            {
                bool hasntFinishedPartnerCase = !CaseBoardProgressionManager.Instance.isCaseCompleted(possibleConsultantCase.GetRequirements().PartnerCaseID);
                if (hasntFinishedPartnerCase)
                {
                    continue;
                }
            }

            // remember that the civ rank 0 is actually the level 1
            bool profileLevelLesserThanExpected = possibleConsultantCase.GetRequirements().PlayerLevel > 0 && PlayerProfile.Instance.ReputationLevel + 1 < possibleConsultantCase.GetRequirements().PlayerLevel;
            if (profileLevelLesserThanExpected)
            {
                continue;
            }

            // The station level is compared without the +1 offset.
            bool policeStationLesserThanExpected = possibleConsultantCase.GetRequirements().PoliceStation > 0 && PoliceStationManager.Instance.GetStationData(PlayerProfile.Instance.LatestActiveDistrict).Level < possibleConsultantCase.GetRequirements().PoliceStation;
            if (policeStationLesserThanExpected)
            {
                continue;
            }

            // same as before, the safety rank 0 is actually the rank 1
            bool districtRankLesserThanExpected = possibleConsultantCase.GetRequirements().SafetyRankLatestDistrict > 0 && PlayerProfile.Instance.GetDistrictData(PlayerProfile.Instance.LatestActiveDistrict).SafetyRank + 1 < possibleConsultantCase.GetRequirements().SafetyRankLatestDistrict;
            if (districtRankLesserThanExpected)
            {
                continue;
            }

            bool notEnoughSoft = possibleConsultantCase.GetRequirements().SoftCurrency > 0 && PlayerProfile.Instance.TotalSoftCEarned < possibleConsultantCase.GetRequirements().SoftCurrency;
            if (notEnoughSoft)
            {
                continue;
            }

            if (!string.IsNullOrEmpty(possibleConsultantCase.GetRequirements().SpecialConsultantCaseID))
            {
                bool hasntFinishedOtherSpecialCase = !CaseBoardProgressionManager.Instance.isCaseCompleted(possibleConsultantCase.GetRequirements().SpecialConsultantCaseID);
                if (hasntFinishedOtherSpecialCase)
                {
                    continue;
                }
            }

            var sectorID = possibleConsultantCase.GetRequirements().DistrictSectorID;

            if (!string.IsNullOrEmpty(sectorID))
            {
                DistrictData profileDistrict = PlayerProfile.Instance.GetDistrictData(PlayerProfile.Instance.LatestActiveDistrict);
                var sectorState = profileDistrict.GetSectorState(sectorID);
                bool sectorNotAvailable = sectorState != SectorPresenter.SectorState.Available;
                if (sectorNotAvailable)
                {
                    continue;
                }

                // The format is e.g. D01S10, so I need to get the sector number here
                var sectorIDSplitted = sectorID.IndexOf("S", 0) + 1;
                var restofCode = sectorID.Length - sectorIDSplitted;
                var sectorNumber = sectorID.Substring(sectorIDSplitted, restofCode);

                var sectorCasesGenerated = profileDistrict.GetSectorCasesGenerated(sectorNumber);
                bool notEnoughCasesFinished = sectorCasesGenerated < possibleConsultantCase.GetRequirements().MinimumCasesGeneratedInSector;
                if (notEnoughCasesFinished)
                {
                    continue;
                }
            }
            
            return possibleConsultantCase.data;
        }

        return null;
    }
}
