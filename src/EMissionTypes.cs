/// <summary>
/// Mission kinds of the police station. A config mission ID that names none of these counts as
/// eMinigames and is read as an ETaskType.
/// </summary>
public enum EMissionTypes
{
    eMinigames = 0,
    eAssignments,
    eConsulting,
    ePartner,
    eProtection,
    eEnergy,
    eLvlUp,
    eReputation,
    eSafetyPoints,
    eOpenGacha
}
