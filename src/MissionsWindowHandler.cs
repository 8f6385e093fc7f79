/*
 * Lists the current district missions in MissionEntry components found under a container, filling
 * one entry per active mission in list order. During one part of the tutorial, refreshing tops up
 * the first mission's progress, and closing the window at the missions tutorial step advances the
 * tutorial.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using AnalyticsSystem;

public class MissionsWindowHandler : Singleton<MissionsWindowHandler>, IWindowHandler
{
    [SerializeField] private RectTransform _missionsContainer;

    //all Prefab Populables below
    private MissionEntry[] _missions;

    //all reference variables
    private GameObject _root;

    protected override void onAwake()
    {
        _root = transform.GetChild(0).gameObject; // root is the child of panel
        // Entries are collected once, inactive ones included; RefreshWindow indexes them by
        // mission position, so there must be at least as many entries as active missions.
        _missions = _missionsContainer.GetComponentsInChildren<MissionEntry>(true);
        // Only the root is deactivated here; unlike HideWindow, this touches neither the tutorial
        // nor registration.
        SetActive(false);
    }

    public void ShowWindow(params object[] args)
    {
        _root.SetActive(true);
        RefreshWindow();
        DistrictSceneController.RegisterWindowHandler(this);
    }




    public void HideWindow()
    {
        _root.SetActive(false);
        // The tutorial is advanced only when closing at exactly this step.
        if(FTUEManager.Instance.FtueStep == Constants.FTUE_MissionsWindow)
        {
            AnalyticsManager.Instance.FTUEFunnelEvent(EFTUEFunnelStep.eStep26);
            FTUEManager.Instance.StepFtue();
            FTUEManager.Instance.ExtraEnableEvent();
        }

        DistrictSceneController.UnregisterWindowHandler(this);
    }

    public void SetActive(bool isActive)
    {
        _root.SetActive(isActive);
    }

    public void RefreshWindow()
    {
        List<PoliceStationData.MissionDataCopy> activeMissions = PoliceStationManager.Instance.CurrentMissions;

        // Between the completed-task step (inclusive) and the missions window step (exclusive), if
        // the first mission is not complete, its progress is raised by its full target amount.
        if(FTUEManager.Instance.FtueStep >= Constants.FTUE_CompletedTaskOnDistrict && FTUEManager.Instance.FtueStep < Constants.FTUE_MissionsWindow && activeMissions.Count > 0)
        {
            PoliceStationData.MissionDataCopy firstMission = activeMissions[0];
            if(!firstMission.IsComplete)
            {
                PoliceStationManager.Instance.AddMissionProgressToCurrentDistrict(firstMission.Type, firstMission.TargetAmount);
            }
        }

        //Update per mission bars & button states
        for (int i = 0; i < activeMissions.Count; i++)
        {
            // Entries beyond the number of active missions keep whatever they last showed.
            _missions[i].FillInfo(activeMissions[i]);
        }
    }


}
