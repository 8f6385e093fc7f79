/*
 * Presents one sector of a district map. It tracks the Locked, Available and Completed states held
 * in the player's district data, owns the sector's SubSectorPresenters, and drives the lock, the
 * case progress UI and the upgrade visuals. Init must run first: it reads the saved state, finds
 * child components, the mesh and the configuration for SectorID, then initializes the subsectors.
 * ReactToUnlockStatusChange generates cases into shuffled subsectors while IsAvailableForCases
 * holds. Completion runs through a popup into MapManagementWindowHandler with two callbacks: one
 * previews an upgrade alternative, the other commits it, stores it and unlocks the next sector.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SceneManagement;
using CasesSystem;
using AnalyticsSystem;
using NarrativesSystem;

public class SectorPresenter : MonoBehaviour
{
    [Serializable]
    public enum SectorState
    {
        Locked = 0,
        Available = 1,
        Completed = 2
    }

    private SectorState _state;
    /// <summary>
    /// Set by UpdateState when the state turns Available and consumed by ReactToUnlockStatusChange,
    /// so state changes and case generation can happen at different moments.
    /// </summary>
    private bool _unlockedRecently;
    private List<SubSectorPresenter> _subSectors = new List<SubSectorPresenter>();
    protected DistrictPresenter _districtPresenter;
    private int _maxCasesInSector;
    private int _maxConcurrentCasesInSector;
    private SectorUpgradeInfo.SectorUpgradeConfiguration _upgradeAssetsConfiguration;
    private SectorUpgradeConfigDefinition.SectorUpgradeConfiguration _upgradeBalanceConfiguration;
    /// <summary>
    /// Asset path of the chosen upgrade alternative; an empty string means none has been applied.
    /// </summary>
    private string _upgradeOptionSelected = string.Empty;
    
    /// <summary>
    /// The upgrade callbacks are held in fields while the map management window may call them, and
    /// are cleared on destroy.
    /// </summary>
    private Action<int> _onStateChangeTriggeredAction;
    private Action<int> _onStateAlternativeTriggeredAction; 

    /// <summary>
    /// For example, district 2 and sector 3 give "D2S3"; this key selects the sector state in the
    /// district data, and SubSectorPresenter extends the same pattern.
    /// </summary>
    public string FullID { get { return "D" + DistrictID + "S" + SectorID; } }
    public int DistrictID { get; private set; }
    public int SectorID { get; private set; }
    public SectorState State { get { return _state; } }
    public List<SubSectorPresenter> SubSectors { get { return _subSectors; } }
    public SectorMeshController meshPresenter { get; private set; }
    public SectorProtectionSystem.FigurineSlotController figurineSlot { get; private set; }
    public LockedSectorController lockedSectorController { get; private set; }
    private SectorCasesUIHelper caseProgressUIHelper { get; set; }
    private UpgradeAlternativeObjectLoader sectorUpgradeLoader { get; set; }

    public void Init(DistrictPresenter coreDistrict, int districtID, int sectorID)
    {
        _unlockedRecently = false;

        DistrictID = districtID;
        SectorID = sectorID;
        _districtPresenter = coreDistrict;
        // The saved state is loaded first so that UpdateState can tell whether it actually
        // changed.
        _state = PlayerProfile.Instance.GetDistrictData(_districtPresenter.FullID).GetSectorState(FullID);

        _subSectors = GetComponentsInChildren<SubSectorPresenter>(true).ToList();
        
        figurineSlot = GetComponentInChildren<SectorProtectionSystem.FigurineSlotController>(true);
        lockedSectorController = GetComponentInChildren<LockedSectorController>(true);
        caseProgressUIHelper = GetComponentInChildren<SectorCasesUIHelper>(true);
        
        meshPresenter = coreDistrict.GetSectorMeshPresenter(this);
        // The upgrade loader is searched under the mesh and may be absent; every later use checks
        // for null.
        sectorUpgradeLoader = meshPresenter.GetComponentInChildren<UpgradeAlternativeObjectLoader>(true);

        // SectorID is used directly as a zero-based index into the district's sector configuration
        // and upgrade configuration arrays.
        DistrictInfo.SectorConfiguration config = _districtPresenter.DistrictInfo.SectorsConfiguration[SectorID];
        // The sector's case total is the number of case flow entries; with 5 entries, the sector
        // counts as completed once 5 cases are completed.
        _maxCasesInSector = config.SectorCaseFlowConfig.Count();
        _maxConcurrentCasesInSector = config.MaxAmountOfConcurrentCases;

        _upgradeAssetsConfiguration = _districtPresenter.DistrictInfo.SectorsUpgradeConfiguration.SectorsConfiguration[SectorID];
        _upgradeBalanceConfiguration = GlobalConfigManager.Instance.DistrictsConfiguration.GetDistrictSectorDef(DistrictID, FullID);
        _upgradeOptionSelected = PlayerProfile.Instance.GetDistrictData(_districtPresenter.FullID).GetSectorCompletedUpgradeData(SectorID.ToString());

        // Sector 0 recomputes its state as if a previous sector were completed, so it becomes
        // Available or Completed. Other sectors keep their saved state and only refresh the mesh
        // without animation.
        if(SectorID == 0)
        {
            UpdateState(false, true);
        }
        else //Tutorial sector doesn`t go through normal procces. From the beginning it is customized
        {
            meshPresenter.UpdateState(this, false);
        }
        // The lock is configured after the state has settled, so it is shown exactly when the
        // sector is Locked.
        lockedSectorController.Init(SectorID, config.SectorTeaserConfig);
        lockedSectorController.ShowLock(_state == SectorState.Locked);

        InitCaseProgressUI();
        InitUpgrades();

        // The position in the GetComponentsInChildren order becomes each subsector's ID.
        for (int i = 0; i < _subSectors.Count; ++i)
        {
            SubSectorPresenter ssp = _subSectors[i];
            ssp.Init(coreDistrict, this, DistrictID, SectorID, i);
        }
    }

    private void OnDestroy()
    {
        _onStateAlternativeTriggeredAction = null;
        _onStateChangeTriggeredAction = null;
    }

    /// <summary>
    /// We need to force a sequence of mutliple animation in POL-14385.
    /// There is a little bit of back and forth to bring the retraction and spawn in sequence, calling all things separatly 
    /// rathern than in one function.
    /// </summary>
    public void ShowUnlockAnimation(out float animWait, out float animExtra)
    {
        // The timings come back through the out parameters so that the caller can sequence the
        // retraction and spawn animations itself.
        lockedSectorController.UnlockAnimation(out animWait, out animExtra);
    }

    public void ShowSectorLock(bool value)
    {
        lockedSectorController.ShowLock(value);
    }

    public void InitCaseProgressUI()
    {
        // The progress UI is enabled only while the sector is Available.
        caseProgressUIHelper.Init(_state == SectorState.Available, GetCasesCompletedInSector(), _maxCasesInSector);
    }

    public void UpdateCasesProgressUI(int casesCompleted)
    {
        caseProgressUIHelper.OnSectorUpdate(casesCompleted, _maxCasesInSector);
    }

    public void RefreshState(bool animated)
    {
        foreach(SubSectorPresenter ssp in _subSectors)
        {
            ssp.RefreshState(animated);
        }
    }

    /// <summary>
    /// Derives the new state from the previous sector's completion, but a full case count overrides
    /// it: with 5 of 5 cases completed, the result is Completed whatever the previous sector's
    /// state. Only a real change is written to the district data and, for Available, marks the
    /// sector as recently unlocked; the mesh is refreshed every time.
    /// </summary>
    public void UpdateState(bool animated, bool isPreviousSectorCompleted)
    {
        DistrictData currentDistrict = PlayerProfile.Instance.GetCurrentDistrictData();
        //Locked or Available (completed is set after all cases are completed)
        SectorState newState = (isPreviousSectorCompleted) ? SectorState.Available : SectorState.Locked;

        if (GetCasesCompletedInSector() == _maxCasesInSector)
        {
            newState = SectorState.Completed;
        }

        if (_state != newState)
        {
            _state = newState;
            if (_state == SectorState.Available)
            {
               _unlockedRecently = true;
            }

            PlayerProfile.Instance.GetDistrictData(_districtPresenter.FullID).ChangeSectorState(FullID, _state);
        }

        meshPresenter.UpdateState(this, animated);
    }

    /// <summary>
    /// Checks whether this locked sector can be unlocked: there is no previous sector or the previous one is completed.
    /// </summary>
    /// <param name="previousSector"></param>
    public bool ReadyToUnlock(SectorPresenter previousSector)
    {
        if (_state != SectorState.Locked)
        {
            return false;
        }

        // A null previous sector means this is the first sector, so it may unlock.
        if (previousSector == null || (previousSector != null && previousSector.State == SectorState.Completed))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// This is the only place where status change animations should be triggered (not in UpdateState function).
    /// After more than one sector could be changed to Available during "day lapse" it wouldn`t be appropriate.
    /// </summary>
    public void ReactToUnlockStatusChange(bool forceRefresh = false) 
    {
        // Runs only after a recent unlock unless forced. A Locked or Completed sector returns
        // below without clearing the flag.
        if (!_unlockedRecently && !forceRefresh)
        {
            return;
        }

        if (_state == SectorState.Locked || _state == SectorState.Completed)
        {
            return;
        }

        // Before the HQ tutorial is completed, the flag is dropped and no cases are generated.
        if (Singleton<FTUEManager>.Instance.FtueStep < Constants.FTUE_CompletedHQTutorial)
        {
            _unlockedRecently = false;
            return; //FTUE is playing, this function will get called again after playing district speech
        }

        // A shuffled copy keeps _subSectors in its original order. Each subsector is visited once,
        // and the loop stops as soon as the sector is no longer available or the district has no
        // next case configuration.
        List<SubSectorPresenter> shuffledArray = new List<SubSectorPresenter>(_subSectors);
        ListUtilities.Shuffle<SubSectorPresenter>(ref shuffledArray);
        foreach (SubSectorPresenter subSector in shuffledArray)
        {
            if (!IsAvailableForCases())
            {
                break;
            }

            DistrictInfo.SectorCaseFlowConfiguration caseConfig = _districtPresenter.GetNextCaseForSectorConfiguration(SectorID);
            if (caseConfig == null)
            {
                break;
            }

            // Assignment cases go into this subsector, and both consultant kinds become consultant
            // cases. A partner case is looked up by case name and falls back to a consultant case
            // if none is found; any other case type generates nothing for this subsector.
            if(caseConfig.CaseType == GameCase.CaseType.Assignment)
            {
                _districtPresenter.GenerateAssigmentCaseInSubSector(subSector.FullID);
            }
            else if(caseConfig.CaseType == GameCase.CaseType.SpecialConsultant || caseConfig.CaseType == GameCase.CaseType.Consultant) //Manual speciak order case type can be treated as normal order from district perspective
            {
                _districtPresenter.GenerateConsultantCaseInSubSector(subSector.FullID);
            }
            else if(caseConfig.CaseType == GameCase.CaseType.Partner)
            {
                bool foundPartner = _districtPresenter.GeneratePartnerCaseInSubSector(caseConfig.CaseName);
                if(!foundPartner)
                {
                    _districtPresenter.GenerateConsultantCaseInSubSector(subSector.FullID);
                }
            }

        }

        // Subsectors are refreshed with animation once, after all generation is done.
        RefreshState(true);

        _unlockedRecently = false;
    }

    /// <summary>
    /// Available only if all of these hold: the sector is Available, staff is assigned to its
    /// figurine slot, fewer cases have been generated than the flow allows, the occupied subsectors
    /// stay below the concurrency limit, and at least one subsector is free.
    /// </summary>
    public bool IsAvailableForCases()
    {
        if(_state != SectorState.Available)
        {
            return false;
        }

        if (figurineSlot.IsStaffAssigned == false)
        {
            return false;
        }

        if(GetCasesGeneratedInSector() >= _maxCasesInSector)
        {
            return false;
        }
        
        //We cannot exceed the maximum amount of concurrent cases in a sector
        int availableSubSectors = _subSectors.Count(subsector => subsector.IsAvailableForCases());
        // Occupied is the total minus free: with 4 subsectors, 2 free and a limit of 2, 4 - 2 = 2
        // >= 2, so no more cases fit.
        if(_subSectors.Count - availableSubSectors >= _maxConcurrentCasesInSector)
        {
            return false;
        }

        return _state == SectorState.Available && availableSubSectors > 0;
    }

    public List<SubSectorPresenter> GetAllAvailableSubSectors()
    {
        return _subSectors.Where(subSector => subSector.IsAvailableForCases()).ToList();
    }

    public Vector3 GetCenterPosition()
    {
        return figurineSlot.transform.position;
    }

    private int GetCasesGeneratedInSector()
    {
        // The generated and completed counts are keyed by SectorID as a string within the
        // district's data, not by FullID.
        return PlayerProfile.Instance.GetDistrictData(_districtPresenter.FullID).GetSectorCasesGenerated(SectorID.ToString());
    }

    private int GetCasesCompletedInSector()
    {
        return PlayerProfile.Instance.GetDistrictData(_districtPresenter.FullID).GetSectorCasesCompleted(SectorID.ToString());
    }

    //Upgrades
    public void ShowSectorCompletedPopUp()
    {
        // Opens the completion popup as an added scene; closing it starts the upgrade selection
        // flow.
        SceneIndexEnum sceneIndex = SceneIndexEnum.SectorCompletedPopUp;
        GenericConfirmationPopupModel simpleTextPopupModel = new GenericConfirmationPopupModel()
        {
            sceneIndex = sceneIndex,
            onClose = OnSectorCompletedPopUpClosed
        };
        SceneTransitionManager.Instance.AddScene(sceneIndex, simpleTextPopupModel);
    }

    private void OnSectorCompletedPopUpClosed()
    {
        // The map management window later calls these with the index of an upgrade option.
        _onStateChangeTriggeredAction = OnSectorUpgradeSelected;
        _onStateAlternativeTriggeredAction = OnSectorUpgradeAlternativeSelected;
        
        MapManagementWindowHandler.Instance.ShowWindow(this, _upgradeBalanceConfiguration, _upgradeAssetsConfiguration, _onStateAlternativeTriggeredAction, _onStateChangeTriggeredAction);

        if(sectorUpgradeLoader != null)
        {
            sectorUpgradeLoader.EnableUpgradeHighlight(_upgradeAssetsConfiguration.UpgradeHighlightPath, transform);
        }
    }



    private void InitUpgrades()
    {
        // Restores the saved upgrade path; an empty path leaves the default visuals.
        SetCurrentUpgradeObject(_upgradeOptionSelected);
    }

    private void OnSectorUpgradeAlternativeSelected(int optionSelected)
    {
        // The option index picks a path from UpgradeAlternativePath; an empty path is ignored.
        string pathToUpgradeAsset = GetUpgradeObjectForSelection(optionSelected);
        if (string.IsNullOrEmpty(pathToUpgradeAsset))
        {
            return;
        }

        SetCurrentUpgradeObject(pathToUpgradeAsset);
    }

    /// <summary>
    /// Commits the upgrade. What is stored is _upgradeOptionSelected, meaning the path last applied
    /// by a preview. After this, HasBeenUpgraded is true, CanUpgrade is false, and the district
    /// unlocks the next sector.
    /// </summary>
    private void OnSectorUpgradeSelected(int optionSelected)
    {
        if(sectorUpgradeLoader != null)
        {
            sectorUpgradeLoader.DisableUpgradeHighlight();
        }

        figurineSlot.OnSectorCompleted();
        PlayerProfile.Instance.GetDistrictData(_districtPresenter.FullID).SetSectorCompletedUpgradeData(SectorID.ToString(), _upgradeOptionSelected);
        
        _districtPresenter.UnlockNextSector();

        // The tutorial advances only when the selection happens at exactly the sector upgrade
        // step.
        if(Singleton<FTUEManager>.Instance.FtueStep == Constants.FTUE_CompleteSectorUpgrade)
        {
            AnalyticsManager.Instance.FTUEFunnelEvent(EFTUEFunnelStep.eStep45);
            FTUEManager.Instance.StepFtue();
        }
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="selectionIdx"></param>
    /// <returns></returns>
    private string GetUpgradeObjectForSelection(int selectionIdx)
    {
        return _upgradeAssetsConfiguration.UpgradeAlternativePath[selectionIdx];
    }

    /// <summary>
    /// Workflow to update the sector visual reflecting selection with a given alternative upgrade. 
    /// If we do not provide an alternative for the upgrade we just set the default neutral material.
    /// If we are inside an sector upgrade information in player data we set it up else we do nothing
    /// Later get the path of the clean upgrade (usually path of upgrade with an added level suffix) and send it forward for update.
    /// </summary>
    /// <param name="pathToSelectedAlternative"></param>
    private void SetCurrentUpgradeObject(string pathToSelectedAlternative)
    {
        // With no loader or an empty path, nothing changes, including the stored selection.
        if(string.IsNullOrEmpty(pathToSelectedAlternative) || sectorUpgradeLoader == null)
        {
            return;
        }

        _upgradeOptionSelected = pathToSelectedAlternative;
        sectorUpgradeLoader.ApplyUpgradeSelection(_upgradeOptionSelected);

        // The clean path is the loader's base path plus the clean material path at the same index
        // as the matching alternative. For example, a match at index 1 appends
        // UpgradeAlternativeCleanMaterialPath[1]; with no match, the base path alone is sent, so
        // the two lists must stay aligned.
        string pathToCleanSectorUpgradedAlternative = sectorUpgradeLoader.pathToUpgradeFiles;
        for (int i = 0; i < _upgradeAssetsConfiguration.UpgradeAlternativePath.Count; i++)
        {
            if (_upgradeOptionSelected == _upgradeAssetsConfiguration.UpgradeAlternativePath[i])
            {
                pathToCleanSectorUpgradedAlternative += _upgradeAssetsConfiguration.UpgradeAlternativeCleanMaterialPath[i];
                break;
            }
        }
        meshPresenter.UpdateState(this, true, pathToCleanSectorUpgradedAlternative);
    }

    public bool CanUpgrade()
    {
        return State == SectorState.Completed && HasBeenUpgraded() == false;
    }

    /// <summary>
    /// This reads the in-memory selection, which a preview may have set before anything is stored;
    /// HasBeenUpgraded reads the stored value instead.
    /// </summary>
    public bool HasUpgradeBeenSelected()
    {
        //is not null or an empty string
        return !string.IsNullOrEmpty(_upgradeOptionSelected);
    }

    public bool HasBeenUpgraded()
    {
        return !string.IsNullOrEmpty(PlayerProfile.Instance.GetDistrictData(_districtPresenter.FullID).GetSectorCompletedUpgradeData(SectorID.ToString()));
    }

    //Helper class
    public class SectorCasesProgress
    {
        public int CasesGenerated;
        public int CasesCompleted;
        public string UpgradeAssetSelection = string.Empty;
    }
}
