using CasesSystem;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Spawns assignment cases, read from the AssignmentCases JSON files, on the district's sub-sectors
/// and frees their sub-sector once claimed.
/// </summary>
public class AssigmentCaseControllerLogic : CaseControllerLogic
{
    public AssigmentCaseControllerLogic(DistrictPresenter district) : base(district)
    {
    }

    public override IEnumerator Init()
    {
        yield return base.Init();

        var currentSubsectors = _districtPresenter.GetAllSubsectorsInDistrict();
        var manager = Singleton<AssignmentCaseManager>.Instance;

        // Copied before iterating because UnregisterAssignedCase changes the manager's collection.
        var currentAssignedCases = new Dictionary<string, GameCase>(manager.CurrentAssignedCases);
        foreach (var item in currentAssignedCases)
        {
            if (item.Value.CaseMapType != GameCase.CaseType.Assignment)
            {
                continue;
            }

            SubSectorPresenter subSector = currentSubsectors.FirstOrDefault(x => x.FullID == item.Key);
            if (subSector == null)
            {
                continue;
            }

            // A saved case whose ID is no longer in the configuration files cannot be shown, so its
            // sub-sector is freed.
            AssignmentCase assignment;
            if (manager.PossibleAssigmentCasesDB.TryGetValue(item.Value.ID, out assignment))
            {
                subSector.AssignCase(assignment, false);
            }
            else
            {
                manager.UnregisterAssignedCase(subSector.FullID);
            }
        }
    }

    public void GenerateInitialCase()
    {
        int safetyRank = _districtPresenter.GetDistrictData().SafetyRank;
        _initialCases = Singleton<GlobalConfigManager>.Instance.Map.GetAssignmentsAmountPerSafetyRank(safetyRank);

        GenerateUpToInitialCases(_districtPresenter.GetAllCasesInThisDistrictOfType(GameCase.CaseType.Assignment).Count, GenerateCaseTargetSubsector);
    }

    /// <summary>
    /// False when the sub-sector is not in this district, already holds a case, or no assignment
    /// fits the player's staff.
    /// </summary>
    public bool GenerateCaseTargetSubsector(string subsectorID)
    {
        SubSectorPresenter subSector = GetAvailableSubSector(subsectorID);
        if (subSector == null)
        {
            return false;
        }

        AssignmentCase nextCase = Singleton<AssignmentCaseManager>.Instance.GetRandomAssignmentCase();
        if (nextCase == null)
        {
            return false;
        }

        subSector.AssignCase(nextCase, false);
        RegisterGeneratedCase(subSector, nextCase);
        return true;
    }

    /// <summary>
    /// Unregisters the case from the sub-sector of this district that holds it; the presenter
    /// clears the sub-sector itself.
    /// </summary>
    public void RemoveAssigmentCase(AssignmentCase caseToRemove)
    {
        var manager = Singleton<AssignmentCaseManager>.Instance;
        foreach (var subSector in _districtPresenter.GetAllSubsectorsInDistrict())
        {
            GameCase assignedCase;
            if (manager.CurrentAssignedCases.TryGetValue(subSector.FullID, out assignedCase) && assignedCase.ID == caseToRemove.ID)
            {
                manager.UnregisterAssignedCase(subSector.FullID);
                break;
            }
        }
    }
}
