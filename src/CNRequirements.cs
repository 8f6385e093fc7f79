/*
 * Requirement data for minigames and assignments: energy cost, staff slot rules and staff count.
 * StaffAndClueRequirement adds the clue assets shown in the tally screen.
 */
using System.Collections.Generic;
using StaffSystem;
using UnityEngine;

public class TaskRequirement
{
    [HideInInspector]
    [Header("Staff requirements")]
    public int EnergyRequirement;
    [HideInInspector]
    public List<StaffRequirement> SlotsRequirements;
    /// <summary>
    /// The inspector limits the staff count to 1 through 3, with 2 as the default.
    /// </summary>
    [Range(1, 3)]
    [HideInInspector]
    public int StaffAmountRequirement = 2;
}

[System.Serializable]
public class StaffRequirement
{
    [SerializeField]
    public int LevelRequirement;
    [SerializeField]
    public StaffSystem.EStaffType TypeRequirement;
}

[System.Serializable]
public class StaffAndClueRequirement : TaskRequirement
{
    [SerializeField]
    [Tooltip("Clues to be displayed in the Tally Screen")]
    public string[] CluesAssets;
}
