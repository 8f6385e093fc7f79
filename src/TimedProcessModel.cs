/*
 * Window model for a timed process: its type, assignment state, start and end narrative IDs, title
 * and description keys, the timed task with its ID, and staff and clue requirements. The
 * timegate-only fields add the case, its assignment case and label, alongside an RCG minigame
 * config.
 */
using System;
using CasesSystem;
using UnityEngine;
using UnityEngine.UI;

public class TimedProcessModel : BaseWindowSceneModel
{
    public TimedProcessType                     Type;
    public AssignmentCaseState                  State;

    public string                               StartNarrative;
    public string                               EndNarrative;

    public string                               WindowTitleID;
    public string                               WindowDescriptionID;

    public TimeManagement.TimedTask             TaskProcess;
    public string                               TaskProcessId;

    public StaffAndClueRequirement              Requirements;

    // Only for Timegates
    public IAssigment                           TimegateCase;
    public AssignmentCase                       AssignmentCase;
    public AssigmentCaseLabel                   AssignmentCaseLabel;

    public MinigameSceneModel.RCGMinigameConfig RCGConfig;

}
