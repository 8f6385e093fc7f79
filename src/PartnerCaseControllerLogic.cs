/*
 * Manages the single partner case in a district. Init restores saved partner cases to the
 * district's subsectors: completed ones are unregistered and recorded in CompletedCase, and the
 * others are reassigned. GenerateInitialCase and GenerateNextPartnerCase add a new partner case
 * only when no partner case in the district is still incomplete. The new case goes to a random
 * available subsector and is recorded in the player profile and the manager.
 */
using CasesSystem;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PartnerCaseControllerLogic : CaseControllerLogic
{
    private bool _completedCase = false;
    public PartnerCaseControllerLogic(DistrictPresenter district) : base(district)
    {
        // The target number of partner cases that GenerateInitialCase fills up to.
        _initialCases = 1;
    }
    public bool CompletedCase => _completedCase;
    public override IEnumerator Init()
    {
        yield return base.Init();

        var currentSubsectors = _districtPresenter.GetAllSubsectorsInDistrict();

        // The loop runs over a copy, so it stays valid if UnregisterAssignedCase changes the
        // manager's dictionary.
        var currentAssginedCases = new Dictionary<string, GameCase>(Singleton<AssignmentCaseManager>.Instance.CurrentAssignedCases);
        foreach (var item in currentAssginedCases)
        {
            if (item.Value.CaseMapType == GameCase.CaseType.Partner)
            {
                foreach (var subSector in currentSubsectors)
                {
                    // Assigned cases are keyed by subsector FullID, which matches the key that
                    // RegisterCase uses below.
                    if (subSector.FullID == item.Key)
                    {
                        //if partiocular assigned case is registered in profile completed cases, unregister it
                        if (Singleton<CaseBoardProgressionManager>.Instance.isCaseCompleted(item.Value.ID))
                        {
                            Singleton<AssignmentCaseManager>.Instance.UnregisterAssignedCase(subSector.FullID);
                            _completedCase = true;
                        }
                        else
                        {
                            subSector.AssignCase(item.Value, false);
                        }
                        // Only one subsector can match the key, so the search stops here.
                        break;
                    }
                }
            }
        }
    }

    public void GenerateInitialCase()
    {
        // if the player has already a partner case, don't generate a new one.

        List<GameCase> casesList = _districtPresenter.GetAllCasesInThisDistrictOfType(GameCase.CaseType.Partner);

        //Once loaded the already existing cases, generate the rest
        var alreadyAssignedCases = casesList.Count;
        // The loop starts from the number of cases already present; with 1 existing and a target
        // of 1 it does nothing. A false return from GenerateNextPartnerCase is not retried.
        for (int i = alreadyAssignedCases; i < _initialCases; i++)
        {
            GenerateNextPartnerCase();
        }
    }

    public bool GenerateNextPartnerCase(bool preCreateCase = false, string partnerCaseName = null)
    {
        //If there's a partner case, don't generate a new one
        List<GameCase> casesList = _districtPresenter.GetAllCasesInThisDistrictOfType(GameCase.CaseType.Partner);

        // Any unfinished partner case blocks generation, while completed ones do not, so an empty
        // list lets generation go ahead.
        for (int i = 0; i < casesList.Count; i++)
        {
            if (!Singleton<CaseBoardProgressionManager>.Instance.isCaseCompleted(casesList[i].ID))
                return false;
        }

        //Choose next partnerCase
        PartnerCase nextPartnerCase = Singleton<AssignmentCaseManager>.Instance.GetNextPartnerCase(partnerCaseName);
        // Returns null when no partner case is available.
        if (nextPartnerCase == null)
        {
            return false;
        }

        //Spawn it
        List<SubSectorPresenter> desks = _districtPresenter.GetAllAvailableSubSectorsInDistrict();
        if (desks.Count > 0)
        {
            // The upper bound is exclusive for ints, so with 4 desks the index is 0 to 3.
            int randomDesksIndex = UnityEngine.Random.Range(0, desks.Count);
            SubSectorPresenter subSector = desks[randomDesksIndex];
            subSector.AssignCase(nextPartnerCase, preCreateCase);

            // Counts the new case against the parent sector in the district's profile data.
            Singleton<PlayerProfile>.Instance.GetDistrictData(_districtPresenter.FullID).AddSectorCasesGenerated(subSector.ParentSectorPresenter.SectorID.ToString());
            Singleton<DistrictsHandler>.Instance.RefreshDistricts();

            //store it in Manager's registered cases
            Singleton<AssignmentCaseManager>.Instance.RegisterCase(subSector.FullID, nextPartnerCase);

            return true;
        }

        return false;
    }
}
