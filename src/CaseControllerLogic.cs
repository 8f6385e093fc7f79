using CasesSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Base of the district case generators: each one restores its saved cases onto the district's
/// sub-sectors in Init and spawns new ones there.
/// </summary>
public class CaseControllerLogic
{
    protected DistrictPresenter _districtPresenter;
    /// <summary>
    /// How many cases of the generator's type GenerateInitialCase fills the district up to.
    /// </summary>
    protected int _initialCases;

    public CaseControllerLogic(DistrictPresenter district)
    {
        _districtPresenter = district;
    }

    public virtual IEnumerator Init()
    {
        yield break;
    }

    /// <summary>
    /// The sub-sector of this district with that ID when it holds no case; null otherwise.
    /// </summary>
    protected SubSectorPresenter GetAvailableSubSector(string subsectorID)
    {
        SubSectorPresenter subSector = _districtPresenter.GetAllSubsectorsInDistrict().FirstOrDefault(x => x.FullID == subsectorID);
        return subSector != null && subSector.IsAvailableForCases() ? subSector : null;
    }

    /// <summary>
    /// Counts a case just placed on the sub-sector towards its sector's case flow and registers
    /// it with the manager.
    /// </summary>
    protected void RegisterGeneratedCase(SubSectorPresenter subSector, GameCase newCase)
    {
        Singleton<PlayerProfile>.Instance.GetDistrictData(_districtPresenter.FullID).AddSectorCasesGenerated(subSector.ParentSectorPresenter.SectorID.ToString());
        Singleton<DistrictsHandler>.Instance.RefreshDistricts();

        Singleton<AssignmentCaseManager>.Instance.RegisterCase(subSector.FullID, newCase);
    }

    /// <summary>
    /// Spawns cases on random free sub-sectors of the district until it holds _initialCases of
    /// them, stopping at the first that cannot be generated.
    /// </summary>
    protected void GenerateUpToInitialCases(int alreadyAssignedCases, Func<string, bool> generateCaseTargetSubsector)
    {
        for (int i = alreadyAssignedCases; i < _initialCases; i++)
        {
            List<SubSectorPresenter> desks = _districtPresenter.GetAllAvailableSubSectorsInDistrict();
            if (desks.Count == 0 || !generateCaseTargetSubsector(desks[UnityEngine.Random.Range(0, desks.Count)].FullID))
            {
                break;
            }
        }
    }
}
