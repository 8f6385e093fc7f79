using TimeManagement;
using UnityEngine;

/// <summary>
/// A case-board node that runs as a timed task (assignment or timegate) instead of a minigame.
/// </summary>
public interface IAssigment
{
    string GetFullID();
    int GetCurrentStepIndex();
    int GetRewardReputation();
    StaffAndClueRequirement GetRequirements();
    TimedTask GetTimedTask();
    GameObject GetAssignmentPrefab();
    void StartTask();
    void Claim();
}
