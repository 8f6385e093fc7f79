using UnityEngine;

/// <summary>
/// Marks a string field that holds the path of an asset (or of a folder) for the editor to pick.
/// It changes nothing at run time.
/// </summary>
public class AssetPathAttribute : PropertyAttribute
{
    public readonly bool IsFolder;
    public readonly bool IsRelative;

    public AssetPathAttribute() { }

    public AssetPathAttribute(bool isFolder, bool isRelative)
    {
        IsFolder = isFolder;
        IsRelative = isRelative;
    }
}
