/*
 * Asset holding a prize's ID string and the resource path of its icon.
 */
using ApplangaSDK.Unity;
using UnityEngine;

[CreateAssetMenu(fileName = "PrizeData", menuName = "Missions/Prize Data", order = 1)]
public class PrizeData : ScriptableObject
{
    /// <summary>
    /// Comes from EPrizeType
    /// </summary>
    [Tooltip("Comes from EPrizeType")]
    public string ID;

    [AssetPath(true, false)]
    public string IconPath;
}
