using UnityEngine;

namespace NarrativesSystem
{
    /// <summary>
    /// Allow you to drag & drop a narrative present in the Resources folder in an Inspector Script field.
    /// </summary>
    public class NarrativeFieldAttribute : AssetPathAttribute
    {
        
        /// <summary>
        /// Takes no arguments, so every narrative field gets identical base flags.
        /// </summary>
        public NarrativeFieldAttribute() : base(true, false) {}
    }

}
