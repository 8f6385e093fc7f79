/*
 * Owns every district presenter under it and brings them up in a fixed order. Each district is
 * given its data from the database by child position, then all districts initialise and sector
 * protection is set up. After the loading screen ends, case generators are built for each district
 * behind a waiting screen. Most queries and events go only to the district at the current active
 * index, while refresh calls go to all districts. The started flag marks the end of this sequence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SectorProtectionSystem;
using UnityEngine;

public class DistrictsHandler : Singleton<DistrictsHandler> {
    public event Action ForceUpdateEvent;

    /// <summary>
    /// Resolved through the district list, so it is valid only after Start has filled that list.
    /// </summary>
    private string _currentActiveDistrictID => _districts[_currentActiveDistrict].FullID;
    private bool _started;
    private int _currentActiveDistrict;
    private List<DistrictPresenter> _districts = new List<DistrictPresenter>();

    public int GetDistrictLength(int index) {
        return _districts[index].SectorsCount;
    }

    public PoliceStationHandler GetCurrentPoliceStation() {
        return _districts[_currentActiveDistrict].StationHandler;
    }

    public int GetCurrentDistrictRank() {
        return _districts[_currentActiveDistrict].GetDistrictData().SafetyRank;
    }

    public int GetSectorsAvailableForProtectionInDistrict() {
        return _districts[_currentActiveDistrict].GetSectorsAvailableForProtectionInDistrict();
    }

    #region START HANDLER

    /// <summary>
    /// Child i takes database entry i, so the database needs at least as many entries as there are
    /// district children. The latest active district is recorded before any district initialises.
    /// </summary>
    private IEnumerator Start() {
        _districts = GetComponentsInChildren<DistrictPresenter>(true).ToList();
        for (int i = 0; i < _districts.Count; i++) {
            var district = _districts[i];
            district.DistrictInfo = DistrictsManager.Instance.MainDatabase[i];
        }

        PlayerProfile.Instance.LatestActiveDistrict = _currentActiveDistrictID;

        //NORMAL DISTRICT INIT
        for (int i = 0; i < _districts.Count; i++) {
            var district = _districts[i];
            yield return district.Init();
        }

        SectorProtectionManager.Instance.Init();

        //THE GENERATION NEEDS TO BE DONE AFTER THE DISTRICT IS FULLY INSTANCED

        yield return new WaitWhile(() => ScreenFadeController.Instance.IsLoadingScreenActive());
        
        ScreenFadeController.Instance.ShowWaitingScreen();
        for (int i = 0; i < _districts.Count; i++) {
            var district = _districts[i];
            // Districts set up their generators one at a time, each coroutine finishing before the
            // next begins.
            yield return district.InitCaseGenerationLogic();
        }

        RefreshDistricts();
        AssignmentCaseManager.Instance.RemoveFirstRunFlag();
        _started = true;
        ScreenFadeController.Instance.HideWaitingScreen();
    }

    #endregion

    #region CASES ACTIONS

    public void RefreshDistricts() {
        foreach (var district in _districts) {
            district.RefreshDistrict();
        }
        // Sector protection is refreshed once, after every district has refreshed its sectors.
        SectorProtectionManager.Instance.Refresh();
    }

    public void RefreshDistrictsUnlockStatuses() {
        foreach (var district in _districts) {
            district.RefreshDistrictUnlockStatus();
        }
    }

    public void RefreshDistrictsCaseGeneration() {
        foreach (var district in _districts) {
            district.RefreshDistrictsCaseGeneration();
        }
    }

    /// <summary>
    /// Does nothing until the districts are collected; only the active district is checked.
    /// </summary>
    public void CheckSectorsCompletion() {
        if (_districts != null && _districts.Count > 0) {
            _districts[_currentActiveDistrict].CheckSectorCompletion();
        }
    }

    public void OnNewCaseSolved() {
        if (_districts != null && _districts.Count > 0) {
            _districts[_currentActiveDistrict].OnNewCaseSolved();
        }
    }

    #endregion

    #region UPGRADES LOGIC

    public bool IsAnyDistrictWaitingForSectorUpgrade() {
        foreach (var district in _districts) {
            if (district.IsWaitingForSectorUpgrade()) {
                return true;
            }
        }

        return false;
    }

    #endregion

    #region CAMERA MANIPULATOR

    /// <summary>
    /// Waits frame by frame until Start has finished, so callers can request a camera move before
    /// the districts are ready.
    /// </summary>
    public IEnumerator ForceMoveCamera(Vector3 centerPosition) {
        while (!_started) {
            yield return null;
        }

        yield return _districts[_currentActiveDistrict].ForceMoveCamera(centerPosition);
    }

    #endregion

    /// <summary>
    /// Raises ForceUpdateEvent only when it has subscribers.
    /// </summary>
    public void RefreshCallback() {
        if (ForceUpdateEvent != null) {
            ForceUpdateEvent.Invoke();
        }
    }
}
