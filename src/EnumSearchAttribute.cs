using System;
using UnityEngine;

/// <summary>
/// Marks an enum field whose values the editor offers in a searchable list. It changes nothing at
/// run time.
/// </summary>
public class EnumSearchAttribute : PropertyAttribute
{
    public readonly Type EnumType;

    public EnumSearchAttribute(Type enumType)
    {
        EnumType = enumType;
    }
}
