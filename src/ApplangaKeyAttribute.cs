using UnityEngine;

/// <summary>
/// Marks a string field that holds a localization key. It changes nothing at run time.
/// </summary>
public class ApplangaKeyAttribute : PropertyAttribute
{
}
