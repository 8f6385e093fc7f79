/// <summary>
/// Achievement IDs; each one in use needs a definition in the achievements config.
/// </summary>
public enum EAchievements
{
    Ach_Rookie = 0,
    Ach_Partner,
    Ach_EagleEye,
    Ach_FastAndSmart
}
