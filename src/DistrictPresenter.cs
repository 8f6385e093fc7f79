/*
 * Drives one district on the map. It finds its sector presenters, mesh controller and police
 * station among its children and sets them up, then creates the assignment, consultant and partner
 * case generators for the district. After that it passes events down: a solved case is credited to
 * the first available sector, which can lead to a completion pop-up. Unlocking walks the sectors
 * in child order, moving the camera, playing the animation and blocking map input until it
 * finishes. A static flag shared by every district presenter lets only one unlock run at a time.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CasesSystem;
using SectorProtectionSystem;
using UnityEngine;
using Object = UnityEngine.Object;

public class DistrictPresenter : MonoBehaviour {
    private DistrictMeshController _districtMeshController;
    private List<SectorPresenter> _districtSectors = new List<SectorPresenter>();
    /// <summary>
    /// Static, so it is shared by all district presenters: while any UnlockSector coroutine runs,
    /// CheckSectorCompletion and UnlockNextSector in every district return at once.
    /// </summary>
    private static bool _unlockingSector = false;

    public DistrictInfo DistrictInfo;
    public GameObject UnlockOverlay;

    public string FullID => DistrictInfo.Id;
    public int SectorsCount => _districtSectors.Count;
    public PoliceStationHandler StationHandler { get; private set; }

    private int _districtID;
    private PartnerCaseControllerLogic _partnerCaseController;
    private AssigmentCaseControllerLogic _assigmentCaseController;
    private ConsultantCaseControllerLogic _consultantCaseController;

    /// <summary>
    /// Delegates to DistrictsManager, which parses the characters after the first one, so "D3"
    /// gives 3.
    /// </summary>
    public static int GetDistrictIndex(string districtID) {
        return DistrictsManager.GetDistrictIndex(districtID);
    }

    #region PUBLIC FUNCTIONS

    /// <summary>
    /// The mesh controller and sectors are searched for among inactive children too, but the
    /// station lookup omits that flag and so finds only an active one. Each sector receives its
    /// position in the child list as its index, so hierarchy order decides sector order, which
    /// CheckSectorCompletion and UnlockNextSector rely on.
    /// </summary>
    public IEnumerator Init() {
        _districtID = DistrictInfo.UId;
        _districtMeshController = GetComponentInChildren<DistrictMeshController>(true);
        _districtSectors = GetComponentsInChildren<SectorPresenter>(true).ToList();
        StationHandler = GetComponentInChildren<PoliceStationHandler>();

        _districtMeshController.Init(DistrictInfo.UId);
        for (int i = 0; i < _districtSectors.Count; i++) {
            SectorPresenter curSector = _districtSectors[i];
            curSector.Init(this, DistrictInfo.UId, i);
        }

        StationHandler.Init();
        // The overlay stays hidden until an unlock or a forced camera move shows it.
        UnlockOverlay.SetActive(false);
        yield return null;
    }

    /// <summary>
    /// Each generator is built and its Init coroutine finishes before the next one starts. If the
    /// consultant or partner generator reports a completed case during setup, the global handler is
    /// told, and it credits the case to the currently active district, which need not be this one.
    /// At the end every sector re-evaluates its unlock status.
    /// </summary>
    public IEnumerator InitCaseGenerationLogic() {
        // CASE GENERATORS
        _assigmentCaseController = new AssigmentCaseControllerLogic(this);
        yield return _assigmentCaseController.Init();

        _consultantCaseController = new ConsultantCaseControllerLogic(this);
        yield return _consultantCaseController.Init();

        // NEED TO ACT LAST
        _partnerCaseController = new PartnerCaseControllerLogic(this);
        yield return _partnerCaseController.Init();


        //notify the district handler that a new case was generated

        if (_consultantCaseController.CompletedCase || _partnerCaseController.CompletedCase) {
            if (DistrictsHandler.Instance != null) {
                DistrictsHandler.Instance.OnNewCaseSolved();
            }
        }

        for (int i = 0; i < _districtSectors.Count; i++) {
            SectorPresenter curSector = _districtSectors[i];
            curSector.ReactToUnlockStatusChange(false);
        }
    }

    public void RefreshDistrict() {
        foreach (var sector in _districtSectors) {
            sector.RefreshState(true);
        }
    }

    public void RefreshDistrictUnlockStatus() {
        foreach (var sector in _districtSectors) {
            sector.ReactToUnlockStatusChange(false);
        }
    }

    public void RefreshDistrictsCaseGeneration() {
        foreach (var sector in _districtSectors) {
            sector.ReactToUnlockStatusChange(true);
        }
    }

    /// <summary>
    /// Does nothing for a type whose generator has not been created yet, as is the case before
    /// InitCaseGenerationLogic. SpecialConsultant uses the consultant generator.
    /// </summary>
    public void GenerateInitialCaseForType(GameCase.CaseType caseType) {
        if (caseType == GameCase.CaseType.Assignment && _assigmentCaseController != null) {
            _assigmentCaseController.GenerateInitialCase();
        } else if ((caseType == GameCase.CaseType.Consultant || caseType == GameCase.CaseType.SpecialConsultant) &&
                   _consultantCaseController != null) {
            _consultantCaseController.GenerateInitialCase();
        } else if (caseType == GameCase.CaseType.Partner && _partnerCaseController != null) {
            _partnerCaseController.GenerateInitialCase();
        }
    }

    public static bool UnlockingSector => _unlockingSector;

    /// <summary>
    /// True as soon as one sector reports it can upgrade; false for a district with no sectors.
    /// </summary>
    public bool IsWaitingForSectorUpgrade() {
        foreach (var sector in _districtSectors) {
            if (sector.CanUpgrade()) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Scans the sectors in order and picks the first one that can upgrade and whose following
    /// sector either does not exist or is ready to unlock after it. For example, with sectors A, B,
    /// C where only B can upgrade, B is chosen if C.ReadyToUnlock(B) holds. Only that one sector
    /// gets the camera focus and completion pop-up per call.
    /// </summary>
    public void CheckSectorCompletion() {
        if (_unlockingSector) {
            return;
        }

        int amount = _districtSectors.Count;

        for (int i = 0; i < amount; i++) {
            var sector = _districtSectors[i];
            int nextIndex = i + 1;
            SectorPresenter nextSector = nextIndex < amount ? _districtSectors[nextIndex] : null;
            if (sector.CanUpgrade()) {
                if (nextSector == null || nextSector.ReadyToUnlock(sector)) {
                    StartCoroutine(FocusOnSectorToBeCompleted(sector));
                    break;
                }
            }
        }
    }

    /// <summary>
    /// The pop-up appears only after the camera has finished animating to the sector's centre x.
    /// </summary>
    private IEnumerator FocusOnSectorToBeCompleted(SectorPresenter sector) {
        var centerPosition = sector.GetCenterPosition();
        yield return InputMapCamera.Instance.AnimateCamera(centerPosition.x, 0);
        sector.ShowSectorCompletedPopUp();
    }

    /// <summary>
    /// Each sector is asked whether it is ready to unlock given the sector before it, with null for
    /// the first sector, and only the first ready one is unlocked.
    /// </summary>
    public void UnlockNextSector() {
        if (_unlockingSector) {
            return;
        }

        SectorPresenter lastCompletedSector = null;
        foreach (var sector in _districtSectors) {
            if (sector.ReadyToUnlock(lastCompletedSector)) {
                StartCoroutine(UnlockSector(sector));
                break;
            }

            lastCompletedSector = sector;
        }
    }

    /// <summary>
    /// Sets the shared flag, shows the overlay and blocks the map for the whole sequence, and
    /// clears all three only after the last wait. The animation reports two delays. State changes
    /// and refreshes happen after the first delay, and the lock is hidden and case progress shown
    /// after the second. A further two seconds pass before input returns.
    /// </summary>
    public IEnumerator UnlockSector(SectorPresenter sector, bool isPreviousSectorCompleted = true) {
        _unlockingSector = true;
        UnlockOverlay.SetActive(true);
        DistrictSceneController.ForceBlockMap = true;
        var centerPosition = sector.GetCenterPosition();
        yield return InputMapCamera.Instance.AnimateCamera(centerPosition.x, 0);
        sector.ShowUnlockAnimation(out var animWait, out var animExtra);
        yield return new WaitForSeconds(animWait);
        sector.UpdateState(false, isPreviousSectorCompleted);
        sector.RefreshState(false);
        RefreshDistrictUnlockStatus();
        SectorProtectionManager.Instance.Refresh();
        yield return new WaitForSeconds(animExtra);
        sector.ShowSectorLock(false);
        sector.InitCaseProgressUI();
        yield return new WaitForSeconds(2f);
        UnlockOverlay.SetActive(false);
        DistrictSceneController.ForceBlockMap = false;
        _unlockingSector = false;
        // Runs after the flag is cleared so that another sector that is ready to complete can get
        // its focus and pop-up at once; while the flag was set, the check would have returned
        // early.
        CheckSectorCompletion();
    }

    /// <summary>
    /// The case is credited only to the first sector in the Available state. If there is no such
    /// sector, nothing is counted, but the station highlight and completion checks still run.
    /// </summary>
    public void OnNewCaseSolved() {
        var availableSectors = GetAllActiveSectorsInDistrict();
        if (availableSectors.Count > 0) {
            var targetSector = availableSectors[0];
            string sectorID = targetSector.SectorID.ToString();
            // Progress is stored in the player's district data under the sector ID as text, then
            // read back so the UI shows the stored total.
            GetDistrictData().AddSectorCasesCompleted(sectorID);
            int completedCases = GetDistrictData().GetSectorCasesCompleted(sectorID);
            targetSector.UpdateCasesProgressUI(completedCases);

            targetSector.UpdateState(false, true);
        }

        StationHandler.CheckIfCanShowRoomUpgradeHighlight();

        CheckSectorCompletion();
        // The case generation refresh is skipped while an unlock sequence is running.
        if (!_unlockingSector) {
            RefreshDistrictsCaseGeneration();
        }
    }

    /// <summary>
    /// Uses the same overlay and map blocking as an unlock, but leaves the shared unlock flag
    /// untouched and passes 1 as the camera call's second argument instead of 0.
    /// </summary>
    public IEnumerator ForceMoveCamera(Vector3 centerPosition) {
        UnlockOverlay.SetActive(true);
        DistrictSceneController.ForceBlockMap = true;
        yield return InputMapCamera.Instance.AnimateCamera(centerPosition.x, 1);
        UnlockOverlay.SetActive(false);
        DistrictSceneController.ForceBlockMap = false;
    }

    public void GenerateAssigmentCaseInSubSector(string subsectorID) {
        if (_assigmentCaseController == null) {
            return;
        }

        _assigmentCaseController.GenerateCaseTargetSubsector(subsectorID);
    }

    /// <summary>
    /// Returns false while the consultant generator does not exist; otherwise returns the
    /// generator's own result.
    /// </summary>
    public bool GenerateConsultantCaseInSubSector(string subsectorID) {
        if (_consultantCaseController == null) {
            return false;
        }

        return _consultantCaseController.GenerateCaseTargetSubsector(subsectorID);
    }

    /// <summary>
    /// The argument is passed on as the partner case ID; returns false while no partner generator
    /// exists.
    /// </summary>
    public bool GeneratePartnerCaseInSubSector(string partnerCaseId) {
        if (_partnerCaseController == null) {
            return false;
        }

        return _partnerCaseController.GenerateNextPartnerCase(false, partnerCaseId);
    }


    /// <summary>
    /// Keeps only the globally assigned cases whose key equals the full ID of a subsector in this
    /// district; each case is checked against every subsector.
    /// </summary>
    public List<GameCase> GetAllCasesInThisDistrict() {
        var districtSubsectors = GetAllSubsectorsInDistrict();
        return Singleton<AssignmentCaseManager>.Instance.AllCurrentAssignedCases
            .Where(currentAssigment => districtSubsectors.Any(x => x.FullID == currentAssigment.Key))
            .Select(currentAssigment => currentAssigment.Value).ToList();
    }

    /// <summary>
    /// Uses the same subsector match as above, but skips cases of other map types before the
    /// subsector check.
    /// </summary>
    public List<GameCase> GetAllCasesInThisDistrictOfType(GameCase.CaseType type) {
        List<SubSectorPresenter> districtSubsectors = GetAllSubsectorsInDistrict();
        List<GameCase> result = new List<GameCase>();

        foreach (var assignedCase in Singleton<AssignmentCaseManager>.Instance.AllCurrentAssignedCases) {
            if (assignedCase.Value.CaseMapType != type) {
                continue;
            }

            if (districtSubsectors.Any(subsector => subsector.FullID == assignedCase.Key)) {
                result.Add(assignedCase.Value);
            }
        }

        return result;
    }

    /// <summary>
    /// The number of cases already generated for the sector selects the next flow entry. With three
    /// entries and two cases generated, entry 2 is returned; once three exist, the result is null.
    /// The sector ID is used directly as the index into the sector configurations.
    /// </summary>
    public DistrictInfo.SectorCaseFlowConfiguration GetNextCaseForSectorConfiguration(int sectorID) {
        int casesGeneratedForThisSector = Singleton<PlayerProfile>.Instance.GetDistrictData(FullID)
            .GetSectorCasesGenerated(sectorID.ToString());

        int maxAmountOfCases =
            DistrictInfo.SectorsConfiguration[sectorID].SectorCaseFlowConfig.Count();

        if (casesGeneratedForThisSector >= maxAmountOfCases) {
            return null;
        }

        return DistrictInfo.SectorsConfiguration[sectorID].SectorCaseFlowConfig[casesGeneratedForThisSector];
    }

    public DistrictData GetDistrictData() {
        return Singleton<PlayerProfile>.Instance.GetUpdatedDistrictData(FullID);
    }

    public List<SectorPresenter> GetAllAvailableSectorsInDistrict() {
        return _districtSectors.Where(sector => sector.IsAvailableForCases()).ToList();
    }

    /// <summary>
    /// Filters by the Available state alone, unlike the method above, which relies on each sector's
    /// own availability check.
    /// </summary>
    public List<SectorPresenter> GetAllActiveSectorsInDistrict() {
        return _districtSectors.Where(x => x.State == SectorPresenter.SectorState.Available).ToList();
    }

    public List<SubSectorPresenter> GetAllAvailableSubSectorsInDistrict() {
        List<SectorPresenter> avaiableSectors = GetAllAvailableSectorsInDistrict();
        List<SubSectorPresenter> result = new List<SubSectorPresenter>();
        foreach (var sectorPresenter in avaiableSectors) {
            result.AddRange(sectorPresenter.GetAllAvailableSubSectors());
        }

        return result;
    }

    /// <summary>
    /// Counts every sector that is not Locked.
    /// </summary>
    public int GetSectorsAvailableForProtectionInDistrict() {
        return _districtSectors.Where(sector => sector.State != SectorPresenter.SectorState.Locked).ToList().Count;
    }

    public List<SubSectorPresenter> GetAllSubsectorsInDistrict() {
        var result = new List<SubSectorPresenter>();
        foreach (var districtSector in _districtSectors) {
            result.AddRange(districtSector.SubSectors);
        }

        return result;
    }

    /// <summary>
    /// Matches meshes by full ID; returns null when no mesh in this district has the presenter's
    /// ID.
    /// </summary>
    public SectorMeshController GetSectorMeshPresenter(SectorPresenter presenter) {
        List<SectorMeshController> sectorsMeshesInDistrict = _districtMeshController.GetAllSectorsMeshesInDistrict();
        return sectorsMeshesInDistrict.FirstOrDefault(mesh => mesh.FullID == presenter.FullID);
    }

    public SubSectorMeshController GetSubSectorMeshPresenter(SubSectorPresenter presenter) {
        List<SubSectorMeshController> subsectorsMeshesInDistrict =
            _districtMeshController.GetAllSubSectorsMeshesInDistrict();
        return subsectorsMeshesInDistrict.FirstOrDefault(mesh => mesh.FullID == presenter.FullID);
    }

    /// <summary>
    /// After removing the case from the generator, clears it from the first subsector whose current
    /// case has the same ID and leaves the other subsectors alone.
    /// </summary>
    public void RemoveAssigmentCaseFromDistrict(AssignmentCase caseToRemove) {
        _assigmentCaseController.RemoveAssigmentCase(caseToRemove);
        List<SubSectorPresenter> subsectors = GetAllSubsectorsInDistrict();
        foreach (var subsector in subsectors) {
            if (subsector.CurrentCase != null && subsector.CurrentCase.ID == caseToRemove.ID) {
                subsector.RemoveCurrentCase();
                break;
            }
        }
    }

    #endregion
}
