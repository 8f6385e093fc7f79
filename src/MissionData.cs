using ApplangaSDK.Unity;
using UnityEngine;

/// <summary>
/// Asset describing one mission type; ID must match a name from EMissionTypes or ETaskType.
/// </summary>
[CreateAssetMenu(fileName = "MissionData", menuName = "Missions/Mission Data", order = 0)]
public class MissionData : ScriptableObject
{
    /// <summary>
    /// Comes from EMissionTypes
    /// Comes from ETaskType
    /// </summary>
    [Tooltip("Comes from EMissionTypes and ETaskType")]
    public string ID;

    /// <summary>
    /// Localization key for the descriptions
    /// </summary>
    [Tooltip("Localization key for the descriptions")]
    [ApplangaKey]
    public string DescriptionKey;

    /// <summary>
    /// Path used with Resources.Load for the mission icon.
    /// </summary>
    [AssetPath(true, false)]
    public string IconPath;
}
