using UnityEngine;

namespace RandomCaseGeneration
{
    /// <summary>
    /// Home of the generated-case data types. Its variation is RandomCaseGeneration.Variation
    /// (RCGThemeConfig.cs); there is no second one.
    /// </summary>
    public class RCGDatabase : ScriptableObject
    {
    }
}
